using System.Threading.Tasks;
using AvalancheX.Tools;
using VELVITO.Library.Data;

namespace VELVITO.Library.Contact
{
    public sealed class VehicleKindDial : Dial<VehicleKindDial, DialEntry>
    {
    }

    public sealed class VehicleModelSerieDial : Dial<VehicleModelSerieDial, VehicleModelSerieDialEntry>
    {
    }

    public sealed class VehicleModelSerieDialEntry : DialEntry
    {
        public int IDVehicleBrand { get; set; } = int.MinValue;

        /// <summary>
        /// Gets the entry that stands for no model serie.
        /// </summary>
        public static VehicleModelSerieDialEntry GetNullEntry()
        {
            return new VehicleModelSerieDialEntry { Name = AvalancheX.Properties.Resources.NullValueItemName };
        }
    }

    public sealed class VehicleModelDial : Dial<VehicleModelDial, VehicleModelDialEntry>
    {
    }

    public sealed class VehicleModelDialEntry : DialEntry
    {
        public int IDVehicleModelSerie { get; set; } = int.MinValue;

        /// <summary>
        /// Gets the entry that stands for no model.
        /// </summary>
        public static VehicleModelDialEntry GetNullEntry()
        {
            return new VehicleModelDialEntry { Name = AvalancheX.Properties.Resources.NullValueItemName };
        }
    }

    public sealed class ContactWebShopSettingDial : Dial<ContactWebShopSettingDial, ContactWebShopSettingEntry>
    {
    }

    /// <summary>
    /// A web shop of the owner, by its code (the shop's domain).
    /// </summary>
    public sealed class ContactWebShopSettingEntry : DialEntry
    {
    }

    public sealed class ContactBranchInfoDial : Dial<ContactBranchInfoDial, DialEntry>
    {
        /// <summary>
        /// Gets the branch's default catalog, int.MinValue when it has none.
        /// </summary>
        public static async Task<int> GetIDCatalogDefaultAsync(int idBranch)
        {
            return await Db.FirstAsync<int?>("SELECT IDCatalogDefault FROM ContactBranchInfo WHERE ID = @idBranch", new { idBranch }) ?? int.MinValue;
        }
    }
}
