using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Business;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// How an added amount meets a line of the same item: added to its amount or in its place.
    /// </summary>
    public enum OrderOutFlowAmountAction
    {
        Add,
        Replace
    }

    /// <summary>
    /// How the item of a new line is provided: Supply gives goods from the branch's own store.
    /// </summary>
    public enum OrderOutFlowItemAction
    {
        Supply
    }

    /// <summary>
    /// An item to add to an order: below which main line (int.MinValue for a main line), how
    /// provided, how many and how the amount is taken, and the line's own name.
    /// </summary>
    public sealed record AddOrderOutFlowData(int IDItem, int IDFlowMain, OrderOutFlowItemAction ItemAction, decimal Amount, OrderOutFlowAmountAction AmountAction, string ItemNameAlt)
    {
        public static AddOrderOutFlowData Get(int idItem, int idFlowMain, OrderOutFlowItemAction itemAction, decimal amount, OrderOutFlowAmountAction amountAction, string itemNameAlt)
        {
            return new AddOrderOutFlowData(idItem, idFlowMain, itemAction, amount, amountAction, itemNameAlt);
        }
    }

    /// <summary>
    /// A text of a line's item (ItemText), shown beside the line's own name.
    /// </summary>
    public sealed class FlowText
    {
        public string TextType { get; private set; } = string.Empty;

        public string Text { get; private set; } = string.Empty;
    }

    /// <summary>
    /// A list of an order's parts; it keeps the saved parts removed from it, which are deleted
    /// when the order is saved.
    /// </summary>
    public class OrderOutPartCollection<T> : BusinessListBase<T>
        where T : BusinessBase<T>
    {
        /// <summary>
        /// Gets the saved parts removed from the list.
        /// </summary>
        protected List<T> DeletedList { get; } = new List<T>();

        internal OrderOutPartCollection(OrderOut orderOut, IEnumerable<T> items)
        {
            OrderOut = orderOut;
            IsReadOnly = orderOut.IsReadOnly;
            foreach (T item in items)
            {
                Add(item);
            }
        }

        public OrderOut OrderOut { get; }

        internal async Task SaveAsync()
        {
            foreach (T item in DeletedList.Concat(this.ToList()))
            {
                await item.SaveAsync();
            }
            DeletedList.Clear();
        }

        protected override void InsertItem(int index, T item)
        {
            item.Parent = OrderOut;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (!this[index].IsNew)
            {
                DeletedList.Add(this[index]);
            }
            base.RemoveItem(index);
        }
    }

    /// <summary>
    /// A line of a service order, stored in table OrderOutFlow: an item with its amount and price
    /// in the order's currency, and the work sources doing it.
    /// </summary>
    public sealed class OrderOutFlow : BusinessBase<OrderOutFlow>
    {
        private static readonly string[] Columns = ["IDDoc", "RowNumber", "IDFlowMain", "IDItem", "ItemCode", "ItemName", "ItemNameAlt", "Amount", "AmountBackorder", "Price",
            "IDStore", "B2CFlowStateCode", "IsFlowWorkSourceRelevant", "WorkSourceNote"];

        private OrderOutFlow()
        {
        }

        public int ID { get; private set; } = int.MinValue;

        public int IDDoc { get; private set; } = int.MinValue;

        public int RowNumber { get; private set; } = int.MinValue;

        /// <summary>
        /// Gets the main line that this line belongs to, int.MinValue for a main line.
        /// </summary>
        public int IDFlowMain { get; private set; } = int.MinValue;

        public int IDItem { get; private set; } = int.MinValue;

        public string ItemCode { get; private set; } = string.Empty;

        public string ItemName { get; private set; } = string.Empty;

        public string ItemNameAlt { get => Get(string.Empty); set => Set(value); }

        public decimal Amount { get => Get(0m); set => Set(value); }

        /// <summary>
        /// Gets the amount still awaited from the supplier.
        /// </summary>
        public decimal AmountBackorder { get; private set; }

        public decimal Price { get; private set; }

        public int IDStore { get; private set; } = int.MinValue;

        /// <summary>
        /// Gets or sets the state of the line's goods ordered from a supplier (B2COrderStateDialX
        /// code), empty for others.
        /// </summary>
        public string B2CFlowStateCode { get => Get(string.Empty); set => Set(value); }

        /// <summary>
        /// Gets a value indicating whether the line is work (a service of kind WORK), done by work sources.
        /// </summary>
        public bool IsFlowWorkSourceRelevant { get; private set; }

        public string WorkSourceNote { get => Get(string.Empty); internal set => Set(value); }

        public int[] IDWorkSourceList { get => Get(Array.Empty<int>()); internal set => Set(value); }

        /// <summary>
        /// Gets the tyre dimension with its indexes when the item is a tyre, otherwise empty.
        /// </summary>
        public string PneuDimension { get; private set; } = string.Empty;

        public string PneuBrandModel { get; private set; } = string.Empty;

        public List<FlowText> FlowTextCollection { get; private set; }

        public bool IsMainFlow => IDFlowMain == int.MinValue;

        /// <summary>
        /// Gets a value indicating whether the line may be deleted: not while goods are awaited.
        /// </summary>
        public bool IsFlowDeletable => !((OrderOut)Parent).IsReadOnly && AmountBackorder == 0;

        internal static async Task<List<OrderOutFlow>> GetListAsync(int idDoc)
        {
            List<OrderOutFlow> list = await Db.QueryAsync<OrderOutFlow>(
                "SELECT f.*, p.PneuDimension, p.PneuBrandModel, (SELECT group_concat(IDWorkSource) FROM FlowWorkSource w WHERE w.IDFlow = f.ID) AS IDWorkSourceList"
                + " FROM OrderOutFlow f LEFT JOIN ItemPneuInfo p ON p.IDItem = f.IDItem WHERE f.IDDoc = @idDoc ORDER BY f.RowNumber", new { idDoc });
            list.ForEach(i => i.MarkOld());
            return list;
        }

        /// <summary>
        /// Makes a new line of the item with its price in the currency; supplied goods come from
        /// the own store.
        /// </summary>
        internal static async Task<OrderOutFlow> NewAsync(int idItem, int idCurrency, OrderOutFlowItemAction itemAction, int rowNumber, int idFlowMain, string itemNameAlt)
        {
            OrderOutFlow flow = await Db.FirstAsync<OrderOutFlow>(
                "SELECT i.IDItem, i.ItemCode, i.ItemName, COALESCE(c.Price, 0) AS Price, COALESCE(s.IDItemServiceKind = 1, 0) AS IsFlowWorkSourceRelevant, p.PneuDimension, p.PneuBrandModel,"
                + " CASE WHEN @supply AND s.IDItem IS NULL AND i.IDObjectType <> 2110 THEN (SELECT MIN(ID) FROM Store WHERE StoreTypeCode = 'INTERNAL') END AS IDStore"
                + " FROM Item i LEFT JOIN ItemPrice c ON c.IDItem = i.IDItem AND c.IDCurrency = @idCurrency LEFT JOIN ItemService s ON s.IDItem = i.IDItem"
                + " LEFT JOIN ItemPneuInfo p ON p.IDItem = i.IDItem WHERE i.IDItem = @idItem",
                new { idItem, idCurrency, supply = itemAction == OrderOutFlowItemAction.Supply });
            flow.RowNumber = rowNumber;
            flow.IDFlowMain = idFlowMain;
            flow.ItemNameAlt = itemNameAlt ?? string.Empty;
            return flow;
        }

        /// <summary>
        /// Loads the texts of the line's item, once.
        /// </summary>
        public async Task EnsureFlowTextCollectionLoadedAsync()
        {
            FlowTextCollection ??= await Db.QueryAsync<FlowText>("SELECT TextType, Text FROM ItemText WHERE IDItem = @IDItem ORDER BY ID", this);
        }

        /// <summary>
        /// Takes the line out of the order; saving the order deletes it.
        /// </summary>
        public void DeleteFlow()
        {
            MarkDeleted();
            ((OrderOut)Parent).FlowCollection.Remove(this);
        }

        protected override async Task InsertAsync()
        {
            IDDoc = ((OrderOut)Parent).IDDoc;
            ID = await Db.InsertAsync("INSERT INTO OrderOutFlow (" + string.Join(", ", Columns) + ") VALUES (" + string.Join(", ", Columns.Select(i => "@" + i)) + ")", this);
            await SaveWorkSourcesAsync();
        }

        protected override async Task UpdateAsync()
        {
            await Db.ExecuteAsync("UPDATE OrderOutFlow SET " + string.Join(", ", Columns.Select(i => i + " = @" + i)) + " WHERE ID = @ID", this);
            await SaveWorkSourcesAsync();
        }

        protected override Task DeleteAsync()
        {
            return Db.ExecuteAsync("DELETE FROM FlowWorkSource WHERE IDFlow = @ID; DELETE FROM OrderOutFlow WHERE ID = @ID", this);
        }

        private async Task SaveWorkSourcesAsync()
        {
            await Db.ExecuteAsync("DELETE FROM FlowWorkSource WHERE IDFlow = @ID", this);
            foreach (int idWorkSource in IDWorkSourceList)
            {
                await Db.ExecuteAsync("INSERT INTO FlowWorkSource (IDFlow, IDWorkSource) VALUES (@ID, @idWorkSource)", new { ID, idWorkSource });
            }
        }
    }
}
