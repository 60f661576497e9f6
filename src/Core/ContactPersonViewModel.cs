using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Client;
using AvalancheX.Client.Interfaces;
using AvalancheX.Copy;
using AvalancheX.Tools;
using System.Threading.Tasks;
using VELVITO.Library.Core;

namespace VELVITO.ViewModels.BELSADEX.Core
{
    /// <summary>
    /// Represents view model backing view designed to edit a person contact.
    /// </summary>
    public sealed class ContactPersonViewModel : ViewModelBase<ContactPerson>
    {
        private Dial _genderTypeDial;

        /// <summary>
        /// Gets the gender type lookup list.
        /// </summary>
        /// <value>The gender type lookup list.</value>
        public Dial GenderTypeDial
        {
            // Created on first use from a clone of the shared dial, then cached for the life of
            // this view model.
            get { return _genderTypeDial ?? (_genderTypeDial = (Dial)DialContainer.GetDial("GenderTypeX").GetClone(true)); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactPersonViewModel"/> class.
        /// </summary>
        /// <param name="exceptionHandler">The exception handler.</param>
        /// <param name="viewService">The view service.</param>
        public ContactPersonViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
        }

        /// <summary>
        /// The codes of required dials.
        /// </summary>
        /// <returns>The required dials codes.</returns>
        protected override string[] GetRequiredDialCodes()
        {
            // Must list "GenderTypeX" so the GenderTypeDial getter can find it in the container.
            return new[] { "GenderTypeX" };
        }

        /// <summary>
        /// Loads the model core.
        /// </summary>
        /// <returns>The task.</returns>
        protected override Task LoadModelCore()
        {
            // The contact is handed in by the caller under "Model"; without that parameter the
            // model stays null.
            Model = Parameters.TryGetValue("Model", out object parameterValue) ? (ContactPerson)parameterValue : null;

            return Task.CompletedTask;
        }
    }
}
