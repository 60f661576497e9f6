/*
 * Declares the unit dial of plain entries, which DialLoader reads under code UnitX.
 */
using AvalancheX.Tools;

namespace VELVITO.Library.Item
{
    public sealed class UnitDial : Dial<UnitDial, DialEntry>
    {
    }
}
