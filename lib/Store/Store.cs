using System.Collections.Generic;
using System.Threading.Tasks;
using AvalancheX.Tools;
using VELVITO.Library.Data;

namespace VELVITO.Library.Store
{
    public sealed class ContactLocationDial : Dial<ContactLocationDial, DialEntry>
    {
    }

    public sealed class StoreInfoDial : Dial<StoreInfoDial, StoreInfoDialEntry>
    {
    }

    /// <summary>
    /// A store with its type (INTERNAL, SUPPLIEREXTERNAL).
    /// </summary>
    public sealed class StoreInfoDialEntry : DialEntry
    {
        public string StoreTypeCode { get; set; } = string.Empty;

        public string StoreTypeName { get; set; } = string.Empty;
    }

    /// <summary>
    /// The number of tyres kept at a location of the wheel store.
    /// </summary>
    public sealed class ContactLocationStoreAmount
    {
        public int IDContactLocation { get; private set; } = int.MinValue;

        public int Amount { get; private set; }
    }

    public sealed class ContactLocationStoreAmountCollection : List<ContactLocationStoreAmount>
    {
        /// <summary>
        /// Gets the number of stored tyres (type 10, not discarded) at each location that holds any.
        /// </summary>
        public static async Task<ContactLocationStoreAmountCollection> GetAsync()
        {
            ContactLocationStoreAmountCollection collection = new ContactLocationStoreAmountCollection();
            collection.AddRange(await Db.QueryAsync<ContactLocationStoreAmount>(
                "SELECT IDContactLocation, COUNT(*) AS Amount FROM StoreExternal WHERE IDStoreExternalType = 10 AND IsDiscarded = 0 AND IDContactLocation IS NOT NULL GROUP BY IDContactLocation"));
            return collection;
        }
    }

    public static class StoreInSupplierExternalCommand
    {
        /// <summary>
        /// Takes the goods of a shipped order line of a supplier's external store into stock and
        /// gives back the line's state, Delivered when they were taken in.
        /// </summary>
        public static async Task<string> ExecuteAsync(int idFlow)
        {
            var args = new { idFlow };
            if (await Db.ExecuteAsync("UPDATE OrderOutFlow SET B2CFlowStateCode = 'Delivered', AmountBackorder = 0 WHERE ID = @idFlow AND B2CFlowStateCode = 'Shipped'"
                + " AND IDStore IN (SELECT ID FROM Store WHERE StoreTypeCode = 'SUPPLIEREXTERNAL')", args) > 0)
            {
                await Db.ExecuteAsync("INSERT INTO StoreStock (IDStore, IDItem, Amount) SELECT IDStore, IDItem, Amount FROM OrderOutFlow WHERE ID = @idFlow"
                    + " ON CONFLICT (IDStore, IDItem) DO UPDATE SET Amount = Amount + excluded.Amount", args);
            }
            return await Db.FirstAsync<string>("SELECT B2CFlowStateCode FROM OrderOutFlow WHERE ID = @idFlow", args);
        }
    }
}
