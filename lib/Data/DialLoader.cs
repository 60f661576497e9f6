/*
 * Looks up a dial code's table, dial type and entry type, reads the entries in ID order through Db
 * and fills a new dial instance. Codes missing from the map fall back to rows of table Dial under
 * that code, read as plain DialEntry into a plain Dial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Tools;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Item;
using VELVITO.Library.Sale;
using VELVITO.Library.Store;

namespace VELVITO.Library.Data
{
    /// <summary>
    /// Loads dials (code tables) from the database; the host hands LoadAsync to
    /// ToolSupport.DialLoader. Plain dials are rows of table Dial under their code, dials with
    /// typed columns have tables of their own.
    /// </summary>
    public static class DialLoader
    {
        /// <summary>
        /// Entries in table Dial are told apart by DialCode, while a table of its own is read
        /// whole. Columns fill the entry type's properties by name.
        /// </summary>
        private static readonly Dictionary<string, (string Table, Type Dial, Type Entry)> _dials = new Dictionary<string, (string, Type, Type)>
        {
            ["CountryX"] = ("Country", typeof(CountryDial), typeof(CountryDialEntry)),
            ["CurrencyX"] = ("Currency", typeof(CurrencyDial), typeof(CurrencyDialEntry)),
            ["ObjectTypeX"] = ("Dial", typeof(ObjectType), typeof(DialEntry)),
            ["VehicleKindDialX"] = ("Dial", typeof(VehicleKindDial), typeof(DialEntry)),
            ["VehicleModelSerieDialX"] = ("VehicleModelSerie", typeof(VehicleModelSerieDial), typeof(VehicleModelSerieDialEntry)),
            ["VehicleModelDialX"] = ("VehicleModel", typeof(VehicleModelDial), typeof(VehicleModelDialEntry)),
            ["UnitX"] = ("Dial", typeof(UnitDial), typeof(DialEntry)),
            ["ContactLocationDialX"] = ("ContactLocation", typeof(ContactLocationDial), typeof(DialEntry)),
            ["ContactWebShopSettingDialX"] = ("ContactWebShopSetting", typeof(ContactWebShopSettingDial), typeof(ContactWebShopSettingEntry)),
            ["StoreInfoDialX"] = ("Store", typeof(StoreInfoDial), typeof(StoreInfoDialEntry)),
            ["WorkSourceDialX"] = ("WorkSource", typeof(WorkSourceDial), typeof(WorkSourceEntry)),
            ["WorkSourceTypeDialX"] = ("WorkSourceType", typeof(WorkSourceTypeDial), typeof(WorkSourceTypeEntry)),
            ["WorkTypeDialX"] = ("Dial", typeof(WorkTypeDial), typeof(WorkTypeEntry)),
        };

        public static async Task<Dial> LoadAsync(string code, DialFilteringCriteria criteria)
        {
            (string table, Type dialType, Type entryType) = _dials.TryGetValue(code, out var dial) ? dial : ("Dial", typeof(Dial), typeof(DialEntry));
            // Without criteria, "UnitX" gives "SELECT * FROM Dial WHERE DialCode = @Code ORDER BY
            // ID" and "CountryX" gives "... FROM Country WHERE 1 = 1 ORDER BY ID". The 1 = 1 lets
            // the criteria clause always start with AND.
            string sql = "SELECT * FROM " + table + " WHERE " + (table == "Dial" ? "DialCode = @Code" : "1 = 1")
                + (criteria == null ? string.Empty : " AND " + criteria.Column + " IN @Values") + " ORDER BY ID";
            // Db binds only names found in the SQL, so Code is ignored for own tables and Values
            // when there are no criteria. @Values is expanded into a parameter list.
            List<object> entries = await Db.QueryAsync(entryType, sql, new { Code = code, criteria?.Values });
            // The dial type needs a parameterless constructor. Fill gets the entries in ID order.
            Dial result = (Dial)Activator.CreateInstance(dialType);
            result.Fill(entries.Cast<DialEntry>());
            return result;
        }
    }
}
