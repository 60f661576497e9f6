using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Business;
using AvalancheX.Client;
using VELVITO.Library.Data;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// A node of a sortiment tree offered for picking: a group or an item with its price, and the
    /// amount the user picks.
    /// </summary>
    public sealed class FlowItemServiceInfo : ObservableBase
    {
        private decimal _amount;

        public int ID { get; private set; } = int.MinValue;

        /// <summary>
        /// Gets the ID of the parent node; int.MinValue at the top of the tree.
        /// </summary>
        public int IDParent { get; private set; } = int.MinValue;

        public bool IsGroupItem { get; private set; }

        public string ImageFileName { get; private set; } = string.Empty;

        public int IDItem { get; private set; } = int.MinValue;

        public string ItemCode { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the item's name, or the group's name.
        /// </summary>
        public string ItemName { get; private set; } = string.Empty;

        public int IDUnit { get; private set; } = int.MinValue;

        public decimal OptimalAmount { get; private set; }

        public decimal Price { get; private set; }

        public int IDCurrency { get; private set; } = int.MinValue;

        public decimal Amount { get => _amount; set => SetProperty(ref _amount, value); }
    }

    public sealed class FlowItemServiceInfoCollection : BusinessListBase<FlowItemServiceInfo>
    {
        /// <summary>
        /// Gets the tree below the sortiment with the items' prices in the currency. The prices are
        /// list prices without VAT, which the ordering type, owner, branch, customer, tax rule and
        /// VAT date do not change.
        /// </summary>
        public static async Task<FlowItemServiceInfoCollection> GetAsync(int idItemSortiment, int idOrderingType, int idCurrency, int idOwner, int idBranch, int idContactCustomer, int idTaxRule, DateTime vatDate)
        {
            List<FlowItemServiceInfo> rows = await Db.QueryAsync<FlowItemServiceInfo>(
                "WITH RECURSIVE Tree (ID, IDParent, Name, ImageFileName, IDItem) AS ("
                + "SELECT ID, NULL, Name, ImageFileName, IDItem FROM ItemSortiment WHERE IDParent = @idItemSortiment"
                + " UNION ALL SELECT s.ID, s.IDParent, s.Name, s.ImageFileName, s.IDItem FROM ItemSortiment s JOIN Tree t ON s.IDParent = t.ID)"
                + " SELECT t.ID, t.IDParent, t.IDItem IS NULL AS IsGroupItem, t.ImageFileName, t.IDItem, i.ItemCode, COALESCE(i.ItemName, t.Name) AS ItemName,"
                + " i.IDUnit, i.OptimalAmount, p.Price, p.IDCurrency FROM Tree t LEFT JOIN Item i ON i.IDItem = t.IDItem"
                + " LEFT JOIN ItemPrice p ON p.IDItem = t.IDItem AND p.IDCurrency = @idCurrency ORDER BY t.ID",
                new { idItemSortiment, idCurrency });
            FlowItemServiceInfoCollection collection = new FlowItemServiceInfoCollection();
            rows.ForEach(collection.Add);
            return collection;
        }

        /// <summary>
        /// Gets the children of the node, and with allLevels all its descendants.
        /// </summary>
        public IEnumerable<FlowItemServiceInfo> GetChildItems(int idParent, bool allLevels)
        {
            List<FlowItemServiceInfo> children = this.Where(i => i.IDParent == idParent).ToList();
            return allLevels ? children.Concat(children.SelectMany(i => GetChildItems(i.ID, true))) : children;
        }
    }
}
