// Stand-in for the ARES company register, the public server that the partner screen asks by
// registration number. It answers from its own small data file, ares.json.
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Ares
{
    /// <summary>
    /// A company as the register holds it.
    /// </summary>
    public sealed class AresCompany
    {
        public string NumID { get; set; }

        public string Name { get; set; }

        public string VATNum { get; set; }

        public string LegalFormCode { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string ZIP { get; set; }
    }

    public static class AresRegister
    {
        /// <summary>
        /// Finds the company with the registration number, or null when the register has none.
        /// </summary>
        public static async Task<AresCompany> FindAsync(string numID)
        {
            using var stream = typeof(AresRegister).Assembly.GetManifestResourceStream("ares.json");
            AresCompany[] companies = await JsonSerializer.DeserializeAsync<AresCompany[]>(stream);
            return companies.FirstOrDefault(i => i.NumID == numID?.Trim());
        }
    }
}
