/*
 * Vehicle contact data holding its SPZ and its owner's contact ID, type and name. IDs default to
 * int.MinValue and strings to empty.
 */
using AvalancheX;
using AvalancheX.Extensions;

namespace VELVITO.ViewModels.BELSADEX.Models
{
    public sealed class DocContactRoleVehicleData
    {
        public int IDContact { get; set; } = int.MinValue;

        public string SPZ { get; set; } = string.Empty;

        public int IDContactOwner { get; set; } = int.MinValue;

        public int IDContactTypeOwner { get; set; } = int.MinValue;

        public string OwnerName { get; set; } = string.Empty;
    }
}
