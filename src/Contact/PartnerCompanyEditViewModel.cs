using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Copy;
using AvalancheX.Extensions;
using AvalancheX.Tools;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.Core;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.ViewModels.BELSADEX.Properties;
using static AvalancheX.Client.Components.MessageSupport;

namespace VELVITO.ViewModels.BELSADEX.Contact
{
    /// <summary>
    /// Represents view model backing view designed to edit a company contact - transport partner.
    /// </summary>
    public sealed class PartnerCompanyEditViewModel : ViewModelBase<PartnerCompanyEdit>
    {
        /// <summary>
        /// Gets the command for partner initialization by ARES information system.
        /// </summary>
        /// <value>The command for partner initialization by ARES information system.</value>
        public AsyncCommand InitializeByARESCommand { get; private set; }

        /// <summary>
        /// Gets the command that selects or initializes partner as specified.
        /// </summary>
        /// <value>The command that selects or initializes partner as specified.</value>
        public AsyncCommand SelectOrInitializeCommand { get; private set; }

        /// <summary>
        /// Gets a value indicating whether command that initialize company by ARES highligts selection.
        /// </summary>
        /// <value>true if command that initialize company by ARES highligts selection; otherwise, false.</value>
        public bool IsInitializeByARESVisible
        {
            // ARES lookup is offered only for a record that is not saved yet; with no model it
            // stays hidden.
            get { return Model?.IsNew ?? false; }
        }

        /// <summary>
        /// Gets the ID of viewing contact or Int32.MinValue if not specified.
        /// </summary>
        /// <value>The ID of viewing contact or Int32.MinValue if not specified.</value>
        public int IDContact { get; private set; } = int.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="PartnerCompanyEditViewModel"/> class.
        /// </summary>
        /// <param name="exceptionHandler">The exception handler.</param>
        /// <param name="viewService">The view service.</param>
        public PartnerCompanyEditViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
            InitializeByARESCommand = new AsyncCommand(InitializeByARES, CanInitializeByARES, Resources.PartnerCompanyEditViewModel_InitializeByARESCommand, CommandManager);
            SelectOrInitializeCommand = new AsyncCommand(SelectOrInitialize, CanSelectOrInitialize, Resources.PartnerCompanyEditViewModel_SelectOrInitializeCommand, CommandManager);
        }

        /// <summary>
        /// Initializes the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        protected override void InitializeParameters(ParameterMap parameters)
        {
            IDContact = parameters.GetValue("IDContact", int.MinValue);
        }

        /// <summary>
        /// Loads the model core.
        /// </summary>
        /// <returns>The task.</returns>
        protected override async Task LoadModelCore()
        {
            // Without an IDContact a new partner is built from the NumID, IDCountry and
            // IDPartnerType parameters; otherwise the stored contact is loaded.
            Model = IDContact == int.MinValue
                ? await PartnerCompanyEdit.NewAsync(Parameters.GetValue("NumID", string.Empty), Parameters.GetValue("IDCountry", int.MinValue), Parameters.GetValue("IDPartnerType", int.MinValue))
                : await PartnerCompanyEdit.GetAsync(IDContact);
        }

        /// <summary>
        /// Called when model has changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnModelChanged(PartnerCompanyEdit oldValue, PartnerCompanyEdit newValue)
        {
            base.OnModelChanged(oldValue, newValue);

            // Takes the ID of the newly assigned model, for example a partner chosen in
            // SelectPartner; a null model keeps the previous ID.
            IDContact = newValue?.IDContact ?? IDContact;

            // Visibility depends on Model.IsNew, so it is re-announced whenever the model is
            // replaced.
            OnPropertyChanged(nameof(IsInitializeByARESVisible));
        }

        /// <summary>
        /// Saves the model core.
        /// </summary>
        /// <returns>The task.</returns>
        protected override async Task SaveModelCore()
        {
            // A partner chosen in SelectPartner is read-only, so saving briefly clears the flag
            // and the state block puts the original value back even when the save throws.
            bool isReadOnly = Model.IsReadOnly;

            using (new StateBlock(() => { Model.IsReadOnly = false; }, () => { Model.IsReadOnly = isReadOnly; }))
            {
                await base.SaveModelCore();
            }
        }

        private bool CanSelectOrInitialize()
        {
            return CanSelectPartner() || CanInitializeByARES();
        }

        private async Task SelectOrInitialize()
        {
            // Both steps can run in turn: if a partner is found, the model becomes read-only and
            // not new, so the ARES step that follows is then normally skipped.
            if (CanSelectPartner())
            {
                await SelectPartner();
            }

            if (CanInitializeByARES())
            {
                await InitializeByARES();
            }
        }

        private bool CanSelectPartner()
        {
            // Looking for an existing partner needs a new, editable record with both a country and
            // a registration number filled in.
            return (Model?.IsNew ?? false) && !Model.IsReadOnly && Model.IDCountry != int.MinValue && !string.IsNullOrEmpty(Model.NumID);
        }

        private async Task SelectPartner()
        {
            using (BusyBlock)
            {
                // Only the first result with a state other than None is used; 3010 is passed the
                // same way as to SetPartnerAsync.
                var partner = (await PartnerSelectorCompanyCollection.GetAsync(3010, PartnerSelector.SelectionMode.PartnersAndPotentialPartners, Model.NumID, Model.IDCountry)).FirstOrDefault(i => i.ResultState != PartnerSelector.ResultState.None);

                if (partner != null)
                {
                    var model = await PartnerCompanyEdit.GetAsync(partner.IDContact);

                    await model.SetPartnerAsync(3010, true);

                    // The existing partner is shown read-only so its stored data is not edited
                    // through this form.
                    model.IsReadOnly = true;

                    Model = model;
                }
            }
        }

        private bool CanInitializeByARES()
        {
            return (Model?.IsNew ?? false) && Model.CanFindARES();
        }

        private async Task InitializeByARES()
        {
            using (BusyBlock)
            {
                // A failed lookup only shows a warning; a successful one overwrites the form
                // fields only when the model allows it.
                if (await Model.FindARESAsync())
                {
                    if (Model.CanOverwriteByARES())
                    {
                        await Model.OverwriteByARESAsync(false);
                    }
                }
                else
                {
                    await AddMessageAsync(MessageType.Warning, Resources.PartnerCompanyEditViewModel_FindARESWarning);
                }
            }
        }
    }
}
