/*
 * Maps rows of table Contact to business objects whose kind is fixed by IDObjectType and whose
 * written columns come from Columns. Each subclass sets its object type in its constructor and
 * appends its own columns to the base list. The base class builds its INSERT and UPDATE statements
 * from that list and binds each @column to the property of the same name. GetAsync loads a row,
 * and SavePartnerAsync adds or updates the contact's partner row of a type.
 */
using System.Linq;
using System.Threading.Tasks;
using AvalancheX.Business;
using VELVITO.Library.Data;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// A contact (company 1001, person 1003 or vehicle 1200), stored in table Contact.
    /// </summary>
    public class Contact : BusinessBase<Contact>
    {
        /// <summary>
        /// IDContact is never in Columns, so an update cannot change it.
        /// </summary>
        public int IDContact { get => Get(int.MinValue); private set => Set(value); }

        /// <summary>
        /// The setter is protected so that the subclass constructors fix the type: 1001, 1003 and
        /// 1200.
        /// </summary>
        public int IDObjectType { get => Get(int.MinValue); protected set => Set(value); }

        public string Name { get => Get(string.Empty); set => Set(value); }

        public string NumID { get => Get(string.Empty); set => Set(value); }

        public int IDCountry { get => Get(int.MinValue); set => Set(value); }

        /// <summary>
        /// Gets the columns of table Contact that this kind of contact writes.
        /// </summary>
        protected virtual string[] Columns => ["IDObjectType", "Name", "NumID", "IDCountry"];

        /// <summary>
        /// SELECT * maps every column onto T, so the caller must ask for the subclass that matches
        /// the row's IDObjectType.
        /// </summary>
        protected static async Task<T> GetAsync<T>(int idContact)
            where T : Contact
        {
            T contact = await Db.FirstAsync<T>("SELECT * FROM Contact WHERE IDContact = @idContact", new { idContact });
            ((Contact)contact).MarkOld();
            return contact;
        }

        protected override async Task InsertAsync()
        {
            // Each entry of Columns is both a column and a parameter name, so it must name a
            // property. For ContactPerson this gives INSERT INTO Contact (IDObjectType, Name,
            // NumID, IDCountry, FirstName, LastName, IDGenderType) VALUES (@IDObjectType, ...,
            // @IDGenderType), and the result becomes IDContact.
            IDContact = await Db.InsertAsync("INSERT INTO Contact (" + string.Join(", ", Columns) + ") VALUES (" + string.Join(", ", Columns.Select(i => "@" + i)) + ")", this);
        }

        protected override Task UpdateAsync()
        {
            // Finds the row by IDContact, so the contact must already have one.
            return Db.ExecuteAsync("UPDATE Contact SET " + string.Join(", ", Columns.Select(i => i + " = @" + i)) + " WHERE IDContact = @IDContact", this);
        }

        /// <summary>
        /// Writes the contact's partner record of the type and gives back its IDPartner.
        /// </summary>
        protected async Task<int> SavePartnerAsync(int idPartnerType, bool selected)
        {
            // Both statements key on IDContact, so the contact must be inserted or loaded first.
            var args = new { IDContact, idPartnerType, selected };
            // The upsert keeps one partner row per contact and type, so a second call with the
            // same type only changes Selected.
            await Db.ExecuteAsync("INSERT INTO Partner (IDContact, IDObjectType, Selected) VALUES (@IDContact, @idPartnerType, @selected) ON CONFLICT (IDContact, IDObjectType) DO UPDATE SET Selected = excluded.Selected", args);
            // The ID is read back by contact and type because the upsert does not return it.
            return await Db.FirstAsync<int>("SELECT IDPartner FROM Partner WHERE IDContact = @IDContact AND IDObjectType = @idPartnerType", args);
        }
    }

    public class ContactCompany : Contact
    {
        public ContactCompany()
        {
            IDObjectType = 1001;
        }

        public string VATNum { get => Get(string.Empty); set => Set(value); }

        public int IDLegalForm { get => Get(int.MinValue); set => Set(value); }

        public string Street { get => Get(string.Empty); set => Set(value); }

        public string City { get => Get(string.Empty); set => Set(value); }

        public string ZIP { get => Get(string.Empty); set => Set(value); }

        /// <summary>
        /// The spread keeps the base columns first.
        /// </summary>
        protected override string[] Columns => [.. base.Columns, "VATNum", "IDLegalForm", "Street", "City", "ZIP"];
    }

    public class ContactPerson : Contact
    {
        public ContactPerson()
        {
            IDObjectType = 1003;
        }

        public string FirstName { get => Get(string.Empty); set => Set(value); }

        public string LastName { get => Get(string.Empty); set => Set(value); }

        public int IDGenderType { get => Get(int.MinValue); set => Set(value); }

        protected override string[] Columns => [.. base.Columns, "FirstName", "LastName", "IDGenderType"];
    }

    public class ContactVehicle : Contact
    {
        public ContactVehicle()
        {
            IDObjectType = 1200;
        }

        /// <summary>
        /// Gets or sets the registration plate, which is also the vehicle's name.
        /// </summary>
        public string SPZ
        {
            get => Get(string.Empty);
            set
            {
                // Name follows the plate, so the Name column holds the SPZ; a later direct set of
                // Name can make them differ.
                Set(value);
                Name = value;
            }
        }

        public int IDVehicleBrand { get => Get(int.MinValue); set => Set(value); }

        public int IDVehicleModelSerie { get => Get(int.MinValue); set => Set(value); }

        public int IDVehicleModel { get => Get(int.MinValue); set => Set(value); }

        public int IDVehicleBodywork { get => Get(int.MinValue); set => Set(value); }

        public int IDVehicleFuel { get => Get(int.MinValue); set => Set(value); }

        public int IDVehicleKind { get => Get(int.MinValue); set => Set(value); }

        public int IDRegistrationCountry { get => Get(int.MinValue); set => Set(value); }

        public int KMState { get => Get(int.MinValue); set => Set(value); }

        protected override string[] Columns => [.. base.Columns, "SPZ", "IDVehicleBrand", "IDVehicleModelSerie", "IDVehicleModel", "IDVehicleBodywork", "IDVehicleFuel", "IDVehicleKind", "IDRegistrationCountry", "KMState"];
    }

    public sealed class ContactVATNumCountry
    {
        /// <summary>
        /// How a VAT number is verified.
        /// </summary>
        public enum VerifyMode
        {
            User,
            Vies
        }
    }
}
