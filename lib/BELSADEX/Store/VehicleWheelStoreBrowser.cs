using System.Threading.Tasks;
using AvalancheX.Client;
using VELVITO.Library.Store;

namespace VELVITO.Library.BELSADEX.Store
{
    /// <summary>
    /// Searches the wheel store of an owner's branch for the sets of a vehicle's plate or a
    /// customer's name.
    /// </summary>
    public sealed class VehicleWheelStoreBrowser : ObservableBase
    {
        private VehicleWheelStoreCollection _vehicleWheelStoreCollection = new VehicleWheelStoreCollection();

        public int IDOwner { get; private set; }

        public int IDBranch { get; private set; }

        /// <summary>
        /// Gets or sets the filter: a part of the vehicle's plate or of the customer's name.
        /// </summary>
        public string SearchedText { get; set; } = string.Empty;

        public VehicleWheelStoreCollection VehicleWheelStoreCollection { get => _vehicleWheelStoreCollection; private set => SetProperty(ref _vehicleWheelStoreCollection, value); }

        public static VehicleWheelStoreBrowser Get(int idOwner, int idBranch)
        {
            return new VehicleWheelStoreBrowser { IDOwner = idOwner, IDBranch = idBranch };
        }

        public bool CanSearch()
        {
            return !string.IsNullOrWhiteSpace(SearchedText);
        }

        public async Task SearchAsync()
        {
            VehicleWheelStoreCollection = await VehicleWheelStoreCollection.GetAsync(IDOwner, IDBranch, SearchedText.Trim());
        }
    }
}
