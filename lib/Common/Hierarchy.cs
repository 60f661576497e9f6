using System.Collections.Generic;
using System.Threading.Tasks;
using VELVITO.Library.Data;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// A node of a catalog's hierarchy with its full code (the codes from the top, "8S05").
    /// </summary>
    public sealed class HierarchySelect
    {
        public int ID { get; private set; } = int.MinValue;

        public string FullCode { get; private set; } = string.Empty;
    }

    public sealed class HierarchySelectCollection : List<HierarchySelect>
    {
        public static HierarchySelectCollection Empty()
        {
            return new HierarchySelectCollection();
        }

        /// <summary>
        /// Gets the nodes of the catalog's hierarchy of the type (30 the sortiments, whose IDs are
        /// those of ItemSortiment).
        /// </summary>
        public static async Task<HierarchySelectCollection> GetAsync(int idCatalog, int idHierarchyType)
        {
            HierarchySelectCollection collection = new HierarchySelectCollection();
            collection.AddRange(await Db.QueryAsync<HierarchySelect>(
                "SELECT ID, FullCode FROM Hierarchy WHERE IDCatalog = @idCatalog AND IDHierarchyType = @idHierarchyType ORDER BY FullCode", new { idCatalog, idHierarchyType }));
            return collection;
        }
    }
}
