using System.Collections.Generic;
using System.Threading.Tasks;
using VELVITO.Library.Data;

namespace VELVITO.Library.Store
{
    /// <summary>
    /// A set of a vehicle's tyres kept in the wheel store: how many of a dimension, season and disc
    /// type lie at a location.
    /// </summary>
    public sealed class VehicleWheelStore
    {
        public int IDVehicle { get; private set; } = int.MinValue;

        public string SPZ { get; private set; } = string.Empty;

        public int IDContactLocation { get; private set; } = int.MinValue;

        public string ItemDiscTypeCode { get; private set; } = string.Empty;

        public int IDSeason { get; private set; } = int.MinValue;

        public string PneuDimension { get; private set; } = string.Empty;

        public int Count { get; private set; }
    }

    public sealed class VehicleWheelStoreCollection : List<VehicleWheelStore>
    {
        /// <summary>
        /// Gets the sets kept in the store (type 10, not discarded) that orders of the owner and
        /// branch took in, whose vehicle plate or order's customer name contains the text.
        /// </summary>
        public static async Task<VehicleWheelStoreCollection> GetAsync(int idOwner, int idBranch, string text)
        {
            VehicleWheelStoreCollection collection = new VehicleWheelStoreCollection();
            collection.AddRange(await Db.QueryAsync<VehicleWheelStore>(
                "SELECT s.IDContactVehicle AS IDVehicle, v.SPZ, s.IDContactLocation, s.ItemDiscTypeCode, s.IDSeason, s.PneuDimension, COUNT(*) AS Count"
                + " FROM StoreExternal s JOIN OrderOut o ON o.IDDoc = s.IDDoc JOIN Contact v ON v.IDContact = s.IDContactVehicle"
                + " WHERE s.IDStoreExternalType = 10 AND s.IsDiscarded = 0 AND o.IDOwner = @idOwner AND o.IDBranch = @idBranch AND o.IDState <> -1"
                + " AND (v.SPZ LIKE @Pattern OR o.CustomerName LIKE @Pattern)"
                + " GROUP BY s.IDContactVehicle, v.SPZ, s.IDContactLocation, s.ItemDiscTypeCode, s.IDSeason, s.PneuDimension ORDER BY v.SPZ, s.IDContactLocation",
                new { idOwner, idBranch, Pattern = "%" + text + "%" }));
            return collection;
        }
    }
}
