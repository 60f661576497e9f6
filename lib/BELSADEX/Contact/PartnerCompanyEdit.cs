using System.Collections.Generic;
using System.Threading.Tasks;
using Ares;
using VELVITO.Library.Core;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// A company contact edited as a partner: saving writes the company and its partner record.
    /// </summary>
    public sealed class PartnerCompanyEdit : ContactCompany
    {
        /// <summary>
        /// The ID of the Czech Republic, the country of the ARES register.
        /// </summary>
        private const int IDCountryCZ = 203;

        private AresCompany _aresCompany;

        public int IDPartnerType { get => Get(int.MinValue); private set => Set(value); }

        public bool IsPartnerSelected { get => Get(false); private set => Set(value); }

        /// <summary>
        /// Gets a value indicating whether the company may be saved, also as a selected partner,
        /// which is read-only.
        /// </summary>
        public override bool IsSavable => IsDirty && IsValid;

        public static async Task<PartnerCompanyEdit> NewAsync(string numID, int idCountry, int idPartnerType)
        {
            PartnerCompanyEdit company = new PartnerCompanyEdit { NumID = numID, IDCountry = idCountry };
            await company.SetPartnerAsync(idPartnerType, true);
            return company;
        }

        public static Task<PartnerCompanyEdit> GetAsync(int idContact)
        {
            return GetAsync<PartnerCompanyEdit>(idContact);
        }

        /// <summary>
        /// Makes the company a partner of the type, written when it is saved.
        /// </summary>
        public Task SetPartnerAsync(int idPartnerType, bool selected)
        {
            IDPartnerType = idPartnerType;
            IsPartnerSelected = selected;
            return Task.CompletedTask;
        }

        public bool CanFindARES()
        {
            return IsNew && !string.IsNullOrEmpty(NumID) && IDCountry == IDCountryCZ;
        }

        /// <summary>
        /// Asks the ARES register for the registration number; true when it knows the company.
        /// </summary>
        public async Task<bool> FindARESAsync()
        {
            _aresCompany = await AresRegister.FindAsync(NumID);
            return _aresCompany != null;
        }

        public bool CanOverwriteByARES()
        {
            return _aresCompany != null && !IsReadOnly;
        }

        /// <summary>
        /// Fills the company from the register's answer; with keepFilled, filled fields stay.
        /// </summary>
        public async Task OverwriteByARESAsync(bool keepFilled)
        {
            int idLegalForm = await Db.FirstAsync<int>("SELECT ID FROM Dial WHERE DialCode = 'LegalFormX' AND Code = @LegalFormCode", _aresCompany);
            Name = Pick(Name, _aresCompany.Name);
            VATNum = Pick(VATNum, _aresCompany.VATNum);
            Street = Pick(Street, _aresCompany.Street);
            City = Pick(City, _aresCompany.City);
            ZIP = Pick(ZIP, _aresCompany.ZIP);
            IDLegalForm = keepFilled && IDLegalForm != int.MinValue || idLegalForm == 0 ? IDLegalForm : idLegalForm;

            string Pick(string value, string aresValue) => keepFilled && !string.IsNullOrEmpty(value) ? value : aresValue ?? string.Empty;
        }

        protected override async Task InsertAsync()
        {
            await base.InsertAsync();
            await SavePartnerAsync();
        }

        protected override async Task UpdateAsync()
        {
            await base.UpdateAsync();
            await SavePartnerAsync();
        }

        private async Task SavePartnerAsync()
        {
            if (IDPartnerType != int.MinValue)
            {
                await SavePartnerAsync(IDPartnerType, IsPartnerSelected);
            }
        }
    }

    public sealed class PartnerSelector
    {
        public enum SelectionMode
        {
            PartnersAndPotentialPartners
        }

        /// <summary>
        /// What a found contact is: a partner of the type asked for, or a contact that may become one.
        /// </summary>
        public enum ResultState
        {
            None,
            Partner,
            PotentialPartner
        }
    }

    public sealed class PartnerSelectorCompany
    {
        public int IDContact { get; private set; } = int.MinValue;

        public PartnerSelector.ResultState ResultState { get; private set; }
    }

    public static class PartnerSelectorCompanyCollection
    {
        /// <summary>
        /// Finds the companies with the registration number in the country, partners of the type first.
        /// </summary>
        public static async Task<IEnumerable<PartnerSelectorCompany>> GetAsync(int idPartnerType, PartnerSelector.SelectionMode selectionMode, string numID, int idCountry)
        {
            return await Db.QueryAsync<PartnerSelectorCompany>(
                "SELECT c.IDContact, CASE WHEN p.IDPartner IS NULL THEN 2 ELSE 1 END AS ResultState FROM Contact c"
                + " LEFT JOIN Partner p ON p.IDContact = c.IDContact AND p.IDObjectType = @idPartnerType"
                + " WHERE c.IDObjectType = 1001 AND c.NumID = @numID AND c.IDCountry = @idCountry ORDER BY ResultState, c.IDContact",
                new { idPartnerType, numID, idCountry });
        }
    }
}
