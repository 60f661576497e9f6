/*
 * Loads the headers of every item that has service data, sorted by item code, and fetches each
 * item's detail parts only when asked. The property list, service kind, texts, attribute tree and
 * price details stay null until the matching Ensure method reads them by the item's ID. Each
 * Ensure method is idempotent: because it assigns with ??=, only its first call queries the
 * database, and later calls keep that result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Item
{
    /// <summary>
    /// A service item (an item with service data) and the parts that its editor loads on demand.
    /// Items of object type 2100 are not editable.
    /// </summary>
    public sealed class ServiceItemLite
    {
        public int ID { get; private set; } = int.MinValue;

        public int IDObjectType { get; private set; } = int.MinValue;

        public string ItemCode { get; private set; } = string.Empty;

        public string ItemName { get; private set; } = string.Empty;

        public int IDUnit { get; private set; } = int.MinValue;

        public List<ItemProp> ItemPropCollection { get; private set; }

        public ItemService ItemService { get; private set; }

        public List<ItemText> ItemTextCollection { get; private set; }

        public List<ObjectAttributeTree> ObjectAttributeTreeCollection { get; private set; }

        public List<PriceListItemDetail> PriceListItemDetailCollection { get; private set; }

        public async Task EnsureItemPropCollectionAsync()
        {
            // The query runs only while the list is null, and rows come back in insertion (ID)
            // order. To force a reload, the property would have to be null again, and its setter
            // is private.
            ItemPropCollection ??= await Db.QueryAsync<ItemProp>("SELECT Property, Value FROM ItemProp WHERE IDItem = @ID ORDER BY ID", this);
        }

        public async Task EnsureItemServiceAsync()
        {
            // If the item has no ItemService row, a fresh ItemService is stored instead of null.
            // Its kind stays int.MinValue, and this call and later calls then return no null.
            ItemService ??= await Db.FirstAsync<ItemService>("SELECT IDItemServiceKind FROM ItemService WHERE IDItem = @ID", this) ?? new ItemService();
        }

        public async Task EnsureItemTextCollectionAsync()
        {
            ItemTextCollection ??= await Db.QueryAsync<ItemText>("SELECT TextType, Text FROM ItemText WHERE IDItem = @ID ORDER BY ID", this);
        }

        public async Task EnsureObjectAttributeTreeCollectionAsync()
        {
            ObjectAttributeTreeCollection ??= await Db.QueryAsync<ObjectAttributeTree>("SELECT Attribute, Value FROM ObjectAttributeTree WHERE IDObject = @ID ORDER BY ID", this);
        }

        /// <summary>
        /// This method lacks the Async suffix that its siblings carry, but it works the same way
        /// and must still be awaited.
        /// </summary>
        public async Task EnsurePriceListItemDetailCollection()
        {
            PriceListItemDetailCollection ??= await Db.QueryAsync<PriceListItemDetail>("SELECT Price, IDPriceRoundValue FROM PriceListItemDetail WHERE IDItem = @ID ORDER BY ID", this);
        }
    }

    public sealed class ServiceItemLiteCollection : List<ServiceItemLite>
    {
        /// <summary>
        /// Gets the items that have service data, by code.
        /// </summary>
        public static async Task<ServiceItemLiteCollection> GetAsync()
        {
            ServiceItemLiteCollection collection = new ServiceItemLiteCollection();
            // EXISTS filters items without joining them to ItemService, so an item with two
            // service rows is still listed once. An item with no service row is left out entirely.
            collection.AddRange(await Db.QueryAsync<ServiceItemLite>(
                "SELECT IDItem AS ID, IDObjectType, ItemCode, ItemName, IDUnit FROM Item i WHERE EXISTS (SELECT 1 FROM ItemService s WHERE s.IDItem = i.IDItem) ORDER BY ItemCode"));
            return collection;
        }
    }

    public sealed class ItemProp
    {
        public string Property { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;
    }

    public sealed class ItemService
    {
        /// <summary>
        /// Gets or sets the service kind (dial ItemServiceKindX).
        /// </summary>
        public int IDItemServiceKind { get; set; } = int.MinValue;
    }

    public sealed class ItemText
    {
        public string TextType { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;
    }

    public sealed class ObjectAttributeTree
    {
        public string Attribute { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;
    }

    public sealed class PriceListItemDetail
    {
        public decimal Price { get; set; }

        /// <summary>
        /// Gets or sets the rounding of the price (dial PriceRoundValueX).
        /// </summary>
        public int IDPriceRoundValue { get; set; } = int.MinValue;
    }
}
