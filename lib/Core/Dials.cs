using AvalancheX.Tools;

namespace VELVITO.Library.Core
{
    public sealed class CountryDial : Dial<CountryDial, CountryDialEntry>
    {
    }

    public sealed class CountryDialEntry : DialEntry
    {
        /// <summary>
        /// Gets or sets a value indicating whether the country is a member of the EU.
        /// </summary>
        public bool EU { get; set; }
    }

    public sealed class ObjectType : Dial<ObjectType, DialEntry>
    {
    }
}
