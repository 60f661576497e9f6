using AvalancheX.Tools;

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
}
