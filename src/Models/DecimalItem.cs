/*
 * Closes NumericItem over decimal, adding no members of its own.
 */
namespace VELVITO.ViewModels.BELSADEX.Models
{
    public sealed class DecimalItem : NumericItem<decimal>
    {
    }
}
