using AvalancheX.Tools;

namespace VELVITO.Library.BELSADEX.Sale
{
    public sealed class CurrencyDial : Dial<CurrencyDial, CurrencyDialEntry>
    {
    }

    public sealed class CurrencyDialEntry : DialEntry
    {
        /// <summary>
        /// Gets or sets the currency's symbol.
        /// </summary>
        public string SG { get; set; } = string.Empty;
    }
}
