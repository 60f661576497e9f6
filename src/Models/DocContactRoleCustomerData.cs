/*
 * Customer contact data whose IDs default to int.MinValue and whose name defaults to an empty
 * string.
 */
using AvalancheX;
using AvalancheX.Extensions;

namespace VELVITO.ViewModels.BELSADEX.Models
{
    public sealed class DocContactRoleCustomerData
    {
        public int IDContact { get; set; } = int.MinValue;

        public int IDContactType { get; set; } = int.MinValue;

        public string Name { get; set; } = string.Empty;
    }
}
