/*
 * Shows a vehicle wheel store collection that arrives ready-made in the "Model" parameter, so
 * loading fetches nothing. Three dials turn location IDs, disc type codes and season IDs into
 * display text. A command opens the PartnerVehicleEdit view for a chosen row, when that view may
 * be shown.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Extensions;
using AvalancheX.Tools;
using System.Threading.Tasks;
using VELVITO.Library.Common;
using VELVITO.Library.Core;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.Store;
using VELVITO.ViewModels.BELSADEX.Properties;

namespace VELVITO.ViewModels.BELSADEX.Store
{
    public sealed class VehicleWheelStoreViewModel : ViewModelBase<VehicleWheelStoreCollection>
    {
        public ContactLocationDial ContactLocationDial => (ContactLocationDial)DialContainer.GetDial("ContactLocationDialX");
        public Dial ItemDiscTypeDial => (Dial)DialContainer.GetDial("ItemDiscTypeDialX");
        public Dial ItemSeasonDial => (Dial)DialContainer.GetDial("ItemSeasonDialX");

        public AsyncCommand<VehicleWheelStore> OpenPartnerVehicleEditCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// One criteria object supplies both the permission check in CanOpenPartnerVehicleEdit and
        /// the view code used when opening.
        /// </summary>
        private ViewCriteria _partnerVehicleEditCriteria = new ViewCriteria("PartnerVehicleEdit");

        public VehicleWheelStoreViewModel(IExceptionHandler exceptionHandler, IViewService viewService) : base(exceptionHandler, viewService)
        {
            OpenPartnerVehicleEditCommand = new AsyncCommand<VehicleWheelStore>(OpenPartnerVehicleEdit, CanOpenPartnerVehicleEdit, Resources.OpenCommand, CommandManager);
        }

        /// <summary>
        /// These codes must match the ones read by the dial properties above.
        /// </summary>
        protected override string[] GetRequiredDialCodes()
        {
            return new string[] { "ContactLocationDialX", "ItemDiscTypeDialX", "ItemSeasonDialX" };
        }

        protected override Task LoadModelCore()
        {
            // Without a "Model" parameter the model stays null.
            Model = Parameters.GetValue<string, object, VehicleWheelStoreCollection>("Model", null);

            return Task.CompletedTask;
        }

        private bool CanOpenPartnerVehicleEdit(VehicleWheelStore obj)
        {
            return obj != null && CanShowView(_partnerVehicleEditCriteria);
        }

        private async Task OpenPartnerVehicleEdit(VehicleWheelStore obj)
        {
            var viewCode = _partnerVehicleEditCriteria.Code;
            var parameters = new ParameterMap(1);

            // The vehicle's IDVehicle is passed under the IDContact key, the only entry the map is
            // sized for.
            parameters.Add("IDContact", obj.IDVehicle);

            var viewCriteria = new ViewCriteria(viewCode, parameters);

            await ShowView<PartnerVehicleEdit>(viewCriteria);
        }



        public string GetContactLocationCode(int idContactLocation)
        {
            // Returns an empty string when the location has no dial entry.
            return ContactLocationDial.GetEntry("ID", idContactLocation)?.Code ?? string.Empty;
        }

        public string GetDiscTypeName(string discTypeCode)
        {
            // Disc types are looked up by their Code column, not by ID, and an unknown code gives
            // an empty string.
            return ItemDiscTypeDial.GetEntry("Code", discTypeCode)?.Name ?? string.Empty;
        }

        public string GetSeasonName(int idSeason)
        {
            // Returns an empty string when the season has no dial entry.
            return ItemSeasonDial.GetEntry("ID", idSeason)?.Name ?? string.Empty;
        }
    }
}
