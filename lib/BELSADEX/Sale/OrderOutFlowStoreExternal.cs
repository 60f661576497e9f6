using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Business;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// The tyres of an order's vehicle in the wheel store: those of type 10 kept in the store,
    /// those of type 20 on the vehicle.
    /// </summary>
    public sealed class OrderOutFlowStoreExternalCollection : OrderOutPartCollection<OrderOutFlowStoreExternal>
    {
        internal OrderOutFlowStoreExternalCollection(OrderOut orderOut, IEnumerable<OrderOutFlowStoreExternal> items)
            : base(orderOut, items)
        {
            IDContactVehicle = orderOut.IDVehicle;
        }

        public int IDContactVehicle { get; }

        public bool CanAddNew(int idStoreExternalType)
        {
            return !IsReadOnly && IDContactVehicle != int.MinValue && (idStoreExternalType == 10 || idStoreExternalType == 20);
        }

        public bool CanAddNew(int idStoreExternalType, OrderOutFlowStoreExternal source)
        {
            return CanAddNew(idStoreExternalType) && Contains(source);
        }

        public async Task<OrderOutFlowStoreExternal> AddNewAsync(int idStoreExternalType)
        {
            OrderOutFlowStoreExternal item = await OrderOutFlowStoreExternal.NewAsync(IDContactVehicle, idStoreExternalType, null);
            Add(item);
            return item;
        }

        /// <summary>
        /// Adds a copy of the tyre, of the type.
        /// </summary>
        public async Task AddNewAsync(int idStoreExternalType, OrderOutFlowStoreExternal source)
        {
            Add(await OrderOutFlowStoreExternal.NewAsync(IDContactVehicle, idStoreExternalType, source));
        }
    }

    /// <summary>
    /// A tyre of a vehicle in the wheel store, stored in table StoreExternal: of type 10 kept at a
    /// location of the store, of type 20 on the vehicle. A discarded tyre is disposed of by the
    /// order that discarded it.
    /// </summary>
    public sealed class OrderOutFlowStoreExternal : BusinessBase<OrderOutFlowStoreExternal>
    {
        private static readonly string[] Columns = ["IDContactVehicle", "IDStoreExternalType", "IDSeason", "PneuDimension", "PneuBrandModel", "ItemDiscTypeCode", "TreadDepth",
            "IDContactLocation", "IDDoc", "IDStoreDescriptorSource", "IsDiscarded", "DiscardingNote", "IDDocDiscard"];

        /// <summary>
        /// The tread depth in mm from which a tyre is still fit for use.
        /// </summary>
        private const decimal TreadDepthUsable = 4m;

        public int ID { get; private set; } = int.MinValue;

        public int IDContactVehicle { get; private set; } = int.MinValue;

        public int IDStoreExternalType { get => Get(int.MinValue); private set => Set(value); }

        public int IDSeason { get => Get(int.MinValue); set => Set(value); }

        public string PneuDimension { get => Get(string.Empty); set => Set(value); }

        public string PneuBrandModel { get => Get(string.Empty); set => Set(value); }

        public string ItemDiscTypeCode { get => Get(string.Empty); set => Set(value); }

        public decimal TreadDepth { get => Get(0m); set => Set(value); }

        public int IDContactLocation { get => Get(int.MinValue); set => Set(value); }

        /// <summary>
        /// Gets the order that took the tyre in.
        /// </summary>
        public int IDDoc { get; private set; } = int.MinValue;

        /// <summary>
        /// Gets the stored tyre that this one was copied from.
        /// </summary>
        public int IDStoreDescriptorSource { get; private set; } = int.MinValue;

        public bool IsDiscarded { get => Get(false); private set => Set(value); }

        public string DiscardingNote { get => Get(string.Empty); private set => Set(value); }

        public int IDDocDiscard { get; private set; } = int.MinValue;

        /// <summary>
        /// Gets a value indicating whether discarding needs a note: the tyre is still fit for use.
        /// </summary>
        public bool IsDiscardingNoteRelevant => TreadDepth >= TreadDepthUsable;

        private OrderOut OrderOut => (OrderOut)Parent;

        /// <summary>
        /// Gets the vehicle's tyres in the store, with those the order discarded.
        /// </summary>
        internal static async Task<List<OrderOutFlowStoreExternal>> GetListAsync(int idContactVehicle, int idDoc)
        {
            List<OrderOutFlowStoreExternal> list = await Db.QueryAsync<OrderOutFlowStoreExternal>(
                "SELECT * FROM StoreExternal WHERE IDContactVehicle = @idContactVehicle AND (IsDiscarded = 0 OR IDDocDiscard = @idDoc) ORDER BY ID", new { idContactVehicle, idDoc });
            list.ForEach(i => i.MarkOld());
            return list;
        }

        /// <summary>
        /// Makes a new tyre of the type, a copy of the source when given; a stored tyre keeps the
        /// source's location or gets the emptiest one.
        /// </summary>
        internal static async Task<OrderOutFlowStoreExternal> NewAsync(int idContactVehicle, int idStoreExternalType, OrderOutFlowStoreExternal source)
        {
            OrderOutFlowStoreExternal item = new OrderOutFlowStoreExternal { IDContactVehicle = idContactVehicle, IDStoreExternalType = idStoreExternalType };
            if (source != null)
            {
                item.IDSeason = source.IDSeason;
                item.SetPneu(source.PneuDimension, source.PneuBrandModel);
                item.ItemDiscTypeCode = source.ItemDiscTypeCode;
                item.TreadDepth = source.TreadDepth;
                item.IDStoreDescriptorSource = source.ID;
            }
            item.IDContactLocation = source?.IDStoreExternalType == 10 && idStoreExternalType == 10 ? source.IDContactLocation : await item.GetIDContactLocationAsync();
            return item;
        }

        internal void SetPneu(string pneuDimension, string pneuBrandModel)
        {
            PneuDimension = pneuDimension;
            PneuBrandModel = pneuBrandModel;
        }

        public bool CanDeleteOrderOutFlowStoreExternal()
        {
            return !OrderOut.IsReadOnly && (IsNew || IDDoc == OrderOut.IDDoc);
        }

        /// <summary>
        /// Takes the tyre out of the list; saving the order deletes it.
        /// </summary>
        public void DeleteOrderOutFlowStoreExternal()
        {
            MarkDeleted();
            OrderOut.OrderOutFlowStoreExternalCollection.Remove(this);
        }

        public bool CanDiscard()
        {
            return !OrderOut.IsReadOnly && !IsDiscarded;
        }

        public Task DiscardAsync(string note)
        {
            IsDiscarded = true;
            DiscardingNote = note ?? string.Empty;
            return Task.CompletedTask;
        }

        public bool CanRestore()
        {
            return !OrderOut.IsReadOnly && IsDiscarded;
        }

        /// <summary>
        /// Gets a value indicating whether the discarded tyre may come back as the other type.
        /// </summary>
        public bool CanRestore(int idStoreExternalType)
        {
            return CanRestore() && idStoreExternalType != IDStoreExternalType && (idStoreExternalType == 10 || idStoreExternalType == 20);
        }

        public void Restore()
        {
            IsDiscarded = false;
            DiscardingNote = string.Empty;
        }

        /// <summary>
        /// Restores the tyre as the type: one going into the store is taken in by this order and
        /// gets the emptiest location on saving, one leaving the store keeps none.
        /// </summary>
        public void Restore(int idStoreExternalType)
        {
            Restore();
            IDStoreExternalType = idStoreExternalType;
            IDDoc = IDStoreExternalType == 10 ? OrderOut.IDDoc : IDDoc;
            IDContactLocation = int.MinValue;
        }

        public bool CanSwap()
        {
            return !OrderOut.IsReadOnly && !IsDiscarded;
        }

        /// <summary>
        /// Swaps the tyre between the store and the vehicle; a tyre going into the store gets the
        /// emptiest location.
        /// </summary>
        public async Task SwapAsync()
        {
            IDStoreExternalType = IDStoreExternalType == 10 ? 20 : 10;
            // A tyre going into the store is taken in by this order (a new one notes itself on saving).
            IDDoc = IDStoreExternalType == 10 ? OrderOut.IDDoc : IDDoc;
            IDContactLocation = await GetIDContactLocationAsync();
        }

        protected override async Task InsertAsync()
        {
            await SetSavedValuesAsync();
            ID = await Db.InsertAsync("INSERT INTO StoreExternal (" + string.Join(", ", Columns) + ") VALUES (" + string.Join(", ", Columns.Select(i => "@" + i)) + ")", this);
        }

        protected override async Task UpdateAsync()
        {
            await SetSavedValuesAsync();
            await Db.ExecuteAsync("UPDATE StoreExternal SET " + string.Join(", ", Columns.Select(i => i + " = @" + i)) + " WHERE ID = @ID", this);
        }

        protected override Task DeleteAsync()
        {
            return Db.ExecuteAsync("DELETE FROM StoreExternal WHERE ID = @ID", this);
        }

        /// <summary>
        /// Notes the orders that took the tyre in and that discard it: the saving one, unless an
        /// earlier one did; a stored tyre without a location (a restored one) gets the emptiest.
        /// </summary>
        private async Task SetSavedValuesAsync()
        {
            IDDoc = IDDoc == int.MinValue ? OrderOut.IDDoc : IDDoc;
            IDDocDiscard = !IsDiscarded ? int.MinValue : IDDocDiscard != int.MinValue ? IDDocDiscard : OrderOut.IDDoc;
            IDContactLocation = IDContactLocation == int.MinValue ? await GetIDContactLocationAsync() : IDContactLocation;
        }

        /// <summary>
        /// Gets the location with the fewest stored tyres for a tyre of type 10, none for others.
        /// </summary>
        private async Task<int> GetIDContactLocationAsync()
        {
            return IDStoreExternalType != 10 ? int.MinValue : await Db.FirstAsync<int>(
                "SELECT l.ID FROM ContactLocation l ORDER BY (SELECT COUNT(*) FROM StoreExternal s WHERE s.IDContactLocation = l.ID AND s.IDStoreExternalType = 10 AND s.IsDiscarded = 0), l.ID LIMIT 1");
        }
    }
}
