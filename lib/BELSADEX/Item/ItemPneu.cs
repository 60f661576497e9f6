using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Item
{
    /// <summary>
    /// A tyre dimension that tyre items have: width, profile and rim diameter.
    /// </summary>
    public sealed class ItemPneuDimension
    {
        public string Width { get; private set; } = string.Empty;

        public string Profile { get; private set; } = string.Empty;

        public string Diameter { get; private set; } = string.Empty;

        /// <summary>
        /// Gets the dimension as written on a tyre, for example "205/55 R16".
        /// </summary>
        public string Name => $"{Width}/{Profile} R{Diameter}";
    }

    /// <summary>
    /// The tyre dimensions to pick from.
    /// </summary>
    public sealed class ItemPneuDimensionSelector : List<ItemPneuDimension>
    {
        public static async Task<ItemPneuDimensionSelector> GetAsync()
        {
            ItemPneuDimensionSelector selector = new ItemPneuDimensionSelector();
            selector.AddRange(await Db.QueryAsync<ItemPneuDimension>(
                "SELECT DISTINCT Width, Profile, Diameter FROM ItemPneu ORDER BY CAST(Diameter AS INTEGER), CAST(Width AS INTEGER), CAST(Profile AS INTEGER)"));
            return selector;
        }
    }

    /// <summary>
    /// A value of a tyre property: a load index ("91") or a speed index ("V", named
    /// "240 km/h (V)").
    /// </summary>
    public sealed class ItemPneuPropValue
    {
        public string Code { get; private set; } = string.Empty;

        public string Name { get; private set; } = string.Empty;
    }

    public sealed class ItemPneuPropValueCollection : List<ItemPneuPropValue>
    {
        public static ItemPneuPropValueCollection Empty()
        {
            return new ItemPneuPropValueCollection();
        }

        /// <summary>
        /// Gets the values of the property (IndexKg or INDEX) that tyres of the dimension have.
        /// </summary>
        public static async Task<ItemPneuPropValueCollection> GetAsync(string propCode, string width, string profile, string diameter)
        {
            ItemPneuPropValueCollection collection = new ItemPneuPropValueCollection();
            collection.AddRange(await Db.QueryAsync<ItemPneuPropValue>(
                "SELECT DISTINCT v.Code, v.Name FROM ItemPneu i JOIN ItemPneuPropValue v ON v.PropCode = @propCode AND v.Code = CASE @propCode WHEN 'INDEX' THEN i.IndexSpeed ELSE i.IndexKg END"
                + " WHERE i.Width = @width AND i.Profile = @profile AND i.Diameter = @diameter ORDER BY v.Code",
                new { propCode, width, profile, diameter }));
            return collection;
        }
    }

    public static class ItemBrandModelListCommand
    {
        /// <summary>
        /// Gets up to count tyre brand and model names that contain the text, ignoring case.
        /// </summary>
        public static async Task<string[]> ExecuteAsync(string text, int count)
        {
            return (await Db.QueryAsync<string>("SELECT DISTINCT BrandModel FROM ItemPneu WHERE BrandModel LIKE '%' || @text || '%' ORDER BY BrandModel LIMIT @count", new { text, count })).ToArray();
        }
    }
}
