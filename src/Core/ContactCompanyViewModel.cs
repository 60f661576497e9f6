using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Copy;
using AvalancheX.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.Core;
using static AvalancheX.Client.Components.MessageSupport;

namespace VELVITO.ViewModels.BELSADEX.Core
{
    /// <summary>
    /// Represents view model backing view designed to edit a company contact.
    /// </summary>
    public sealed class ContactCompanyViewModel : ViewModelBase<ContactCompany>
    {
        private bool _showAllCountries;
        private CountryDial _countryDial;
        private Dial _legalFormDial;

        /// <summary>
        /// Gets or sets a value indicating whether the country lookup list offers all countries, not only the EU ones.
        /// </summary>
        /// <value><c>true</c> if all countries are offered; otherwise, <c>false</c>.</value>
        public bool ShowAllCountries
        {
            get { return _showAllCountries; }
            set { SetProperty(ref _showAllCountries, value, OnShowAllCountriesChanged); }
        }

        /// <summary>
        /// Gets the country lookup list.
        /// </summary>
        /// <value>The country lookup list.</value>
        public CountryDial CountryDial
        {
            // The clone is built once and cached; the filter keeps EU countries, or every country
            // while _showAllCountries is true. The cache must be dropped whenever that flag
            // changes.
            get { return _countryDial ?? (_countryDial = ((CountryDial)DialContainer.GetDial("CountryX")).GetClone(true, i => i.EU || _showAllCountries)); }
        }

        /// <summary>
        /// Gets the lookup list of legal forms.
        /// </summary>
        /// <value>The lookup list of legal forms.</value>
        public Dial LegalFormDial
        {
            // The shared dial is cloned, so this editor's copy can be used without touching the
            // container's instance.
            get { return _legalFormDial ?? (_legalFormDial = (Dial)DialContainer.GetDial("LegalFormX").GetClone(true)); }
        }

        /// <summary>
        /// Gets the Value Added Tax Number verifry command.
        /// </summary>
        /// <value>The Value Added Tax Number verifry command.</value>
        public AsyncCommand<ContactVATNumCountry.VerifyMode> VATNumVerifyCommand { get; private set; }

        private void OnShowAllCountriesChanged(bool oldValue, bool newValue)
        {
            // Dropping the cache makes the next read rebuild the list with the new filter; the
            // change notification makes the binding read it again.
            _countryDial = null;

            OnPropertyChanged("CountryDial");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactCompanyViewModel"/> class.
        /// </summary>
        /// <param name="exceptionHandler">The exception handler.</param>
        /// <param name="viewService">The view service.</param>
        public ContactCompanyViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
            VATNumVerifyCommand = new AsyncCommand<ContactVATNumCountry.VerifyMode>(VATNumVerify, CanVATNumVerify, string.Empty, CommandManager);
        }

        /// <summary>
        /// The codes of required dials.
        /// </summary>
        /// <returns>The required dials codes.</returns>
        protected override string[] GetRequiredDialCodes()
        {
            // These codes have to match the GetDial keys used by the lookup properties, or those
            // reads will not find a loaded dial.
            return new[] { "CountryX", "LegalFormX" };
        }

        /// <summary>
        /// Loads the model core.
        /// </summary>
        /// <returns>The task.</returns>
        protected override Task LoadModelCore()
        {
            Model = Parameters.TryGetValue("Model", out object parameterValue) ? (ContactCompany)parameterValue : null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when model has changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnModelChanged(ContactCompany oldValue, ContactCompany newValue)
        {
            // The country is read before the base call, and the flag is set after it, so it is
            // decided from the new model's data.
            int idCountry = newValue?.IDCountry ?? int.MinValue;

            base.OnModelChanged(oldValue, newValue);

            // All countries are shown only when the saved country is missing from the EU-only
            // list; otherwise the selected value would not appear in it. With no country the list
            // stays EU-only.
            ShowAllCountries = idCountry != int.MinValue && !((CountryDial)DialContainer.GetDial("CountryX")).Any(i => i.ID == idCountry && i.EU);
        }

        private bool CanVATNumVerify(ContactVATNumCountry.VerifyMode mode)
        {
            return false;
        }

        private async Task VATNumVerify(ContactVATNumCountry.VerifyMode mode)
        {
            await AddMessageAsync(MessageType.Error, "TODO VATNumVerify");
        }
    }
}
