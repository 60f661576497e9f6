using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Interfaces;
using AvalancheX.Components;
using AvalancheX.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;

namespace VELVITO.ViewModels.BELSADEX.Contact
{
    /// <summary>
    /// Represents view model backing view designed to edit a vehicle ownership record.
    /// </summary>
    public sealed class ContactVehicleViewModel : ViewModelBase<ContactVehicle>
    {
        /// <summary>
        /// Caches keyed by brand ID and by model series ID, so each dependent list is fetched from
        /// the server only once per view model.
        /// </summary>
        private Dictionary<int, VehicleModelSerieDial> _vehicleModelSerieDialList = new Dictionary<int, VehicleModelSerieDial>();
        private Dictionary<int, VehicleModelDial> _vehicleModelDialList = new Dictionary<int, VehicleModelDial>();

        private bool _showAllRegistrationCountries;
        private CountryDial _countryDial;
        private Dial _vehicleBrandDial;
        private Dial _vehicleBodyworkDial;
        private Dial _vehicleFuelDial;
        private VehicleKindDial _vehicleKindDial;

        /// <summary>
        /// Gets or sets a value indicating whether the country lookup list offers all countries, not only the EU ones.
        /// </summary>
        /// <value><c>true</c> if all countries are offered; otherwise, <c>false</c>.</value>
        public bool ShowAllRegistrationCountries
        {
            get { return _showAllRegistrationCountries; }
            set { SetProperty(ref _showAllRegistrationCountries, value, OnShowAllRegistrationCountriesChanged); }
        }

        /// <summary>
        /// Gets the country lookup list.
        /// </summary>
        /// <value>The country lookup list.</value>
        public CountryDial CountryDial
        {
            // Same caching rule as other country lists: EU countries only, unless
            // _showAllRegistrationCountries is set, and the cache is dropped when the flag
            // changes.
            get { return _countryDial ?? (_countryDial = ((CountryDial)DialContainer.GetDial("CountryX")).GetClone(true, i => i.EU || _showAllRegistrationCountries)); }
        }

        /// <summary>
        /// Gets the vehicle brand lookup list.
        /// </summary>
        /// <value>The vehicle brand lookup list.</value>
        public Dial VehicleBrandDial
        {
            get { return _vehicleBrandDial ?? (_vehicleBrandDial = (Dial)DialContainer.GetDial("VehicleBrandDialX").GetClone(true)); }
        }

        /// <summary>
        /// Gets the vehicle bodywork lookup list.
        /// </summary>
        /// <value>The vehicle bodywork lookup list.</value>
        public Dial VehicleBodyworkDial
        {
            get { return _vehicleBodyworkDial ?? (_vehicleBodyworkDial = (Dial)DialContainer.GetDial("VehicleBodyworkDialX").GetClone(true)); }
        }

        /// <summary>
        /// Gets the lookup list of fuel types.
        /// </summary>
        /// <value>The lookup list of fuel types.</value>
        public Dial VehicleFuelDial
        {
            get { return _vehicleFuelDial ?? (_vehicleFuelDial = (Dial)DialContainer.GetDial("VehicleFuelDialX").GetClone(true)); }
        }

        /// <summary>
        /// Gets the vehicle kind lookup list.
        /// </summary>
        /// <value>The vehicle kind lookup list.</value>
        public VehicleKindDial VehicleKindDial
        {
            get { return _vehicleKindDial ?? (_vehicleKindDial = (VehicleKindDial)DialContainer.GetDial("VehicleKindDialX").GetClone(true)); }
        }

        /// <summary>
        /// Gets the lookup list of vehicle model series for vehicle brand of model.
        /// </summary>
        /// <value>The lookup list of vehicle model series for vehicle brand of model.</value>
        public IEnumerable<VehicleModelSerieDialEntry> VehicleModelSerieDialEntries
        {
            get
            {
                int idVehicleBrand = Model?.IDVehicleBrand ?? int.MinValue;

                // No brand yields a single null entry so the picker still has an item; a brand
                // whose series have not been loaded yields null until
                // EnsureVehicleModelSerieDialLoaded has run for it.
                return idVehicleBrand == int.MinValue ? Enumerable.Repeat(VehicleModelSerieDialEntry.GetNullEntry(), 1) : _vehicleModelSerieDialList.TryGetValue(idVehicleBrand, out var dial) ? dial : null;
            }
        }

        /// <summary>
        /// Gets the lookup list of vehicle models for vehicle model serie of model.
        /// </summary>
        /// <value>The lookup list of vehicle models for vehicle model serie of model.</value>
        public IEnumerable<VehicleModelDialEntry> VehicleModelDialEntries
        {
            get
            {
                int idVehicleModelSerie = Model?.IDVehicleModelSerie ?? int.MinValue;

                // Same rules as the series list: a single null entry when there is no series, null
                // while that series' models are not loaded yet.
                return idVehicleModelSerie == int.MinValue ? Enumerable.Repeat(VehicleModelDialEntry.GetNullEntry(), 1) : _vehicleModelDialList.TryGetValue(idVehicleModelSerie, out var dial) ? dial : null;
            }
        }

        private void OnShowAllRegistrationCountriesChanged(bool oldValue, bool newValue)
        {
            _countryDial = null;

            OnPropertyChanged("CountryDial");
        }

        /// <summary>
        /// Ensures the vehicle model series dial for specific vehicle brand is loaded.
        /// </summary>
        /// <param name="idVehicleBrand">The vehicle bramd identifier.</param>
        /// <returns>The task with vehicle model series dial.</returns>
        public async Task<VehicleModelSerieDial> EnsureVehicleModelSerieDialLoaded(int idVehicleBrand)
        {
            // A miss loads only the series of this brand from the server and stores a clone, so
            // later calls for the same brand reuse it. Concurrent calls for the same brand may
            // both load, and the last one stored wins.
            if (!_vehicleModelSerieDialList.TryGetValue(idVehicleBrand, out var dial))
            {
                dial = (VehicleModelSerieDial)(await ToolSupport.GetDialAsync("VehicleModelSerieDialX", DialFilteringCriteria.Contains("IDVehicleBrand", new[] { idVehicleBrand }))).GetClone(true);

                _vehicleModelSerieDialList[idVehicleBrand] = dial;
            }

            return dial;
        }

        /// <summary>
        /// Ensures the vehicle model dial for specific vehicle model serie is loaded.
        /// </summary>
        /// <param name="idVehicleModelSerie">The vehicle model serie identifier.</param>
        /// <returns>The task with vehicle model dial.</returns>
        public async Task<VehicleModelDial> EnsureVehicleModelDialLoaded(int idVehicleModelSerie)
        {
            // Same lazy, per-key loading as the series dial, keyed by model series ID.
            if (!_vehicleModelDialList.TryGetValue(idVehicleModelSerie, out var dial))
            {
                dial = (VehicleModelDial)(await ToolSupport.GetDialAsync("VehicleModelDialX", DialFilteringCriteria.Contains("IDVehicleModelSerie", new[] { idVehicleModelSerie }))).GetClone(true);

                _vehicleModelDialList[idVehicleModelSerie] = dial;
            }

            return dial;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactVehicleViewModel"/> class.
        /// </summary>
        /// <param name="exceptionHandler">The exception handler.</param>
        /// <param name="viewService">The view service.</param>
        public ContactVehicleViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
        }

        /// <summary>
        /// The codes of required dials.
        /// </summary>
        /// <returns>The required dials codes.</returns>
        protected override string[] GetRequiredDialCodes()
        {
            // Brand and model lists are not listed here because they are loaded on demand per
            // brand and per series.
            return new[] { "CountryX", "VehicleBrandDialX", "VehicleBodyworkDialX", "VehicleFuelDialX", "VehicleKindDialX" };
        }

        /// <summary>
        /// Loads the model core.
        /// </summary>
        /// <returns>The task.</returns>
        protected override Task LoadModelCore()
        {
            Model = Parameters.TryGetValue("Model", out var parameterValue) ? (ContactVehicle)parameterValue : null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when model has changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnModelChanged(ContactVehicle oldValue, ContactVehicle newValue)
        {
            // The registration country is taken before the base call so the EU-only check runs
            // against the new record.
            int idCountry = newValue?.IDRegistrationCountry ?? int.MinValue;

            base.OnModelChanged(oldValue, newValue);

            // A registration country outside the EU-only list switches to all countries so the
            // current value still appears.
            ShowAllRegistrationCountries = idCountry != int.MinValue && !((CountryDial)DialContainer.GetDial("CountryX")).Any(i => i.ID == idCountry && i.EU);
        }
    }
}
