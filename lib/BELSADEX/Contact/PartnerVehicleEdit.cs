using System.Threading.Tasks;
using VELVITO.Library.Core;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// The owner of a vehicle: the owner's partner, to which the vehicle's partner is linked by
    /// type 3201.
    /// </summary>
    public sealed class PartnerVehicleLink
    {
        public int IDPartnerOwner { get; set; } = int.MinValue;

        public int IDContactOwner { get; set; } = int.MinValue;

        public int IDContactTypeOwner { get; set; } = int.MinValue;

        public string OwnerName { get; set; } = string.Empty;
    }

    /// <summary>
    /// A vehicle contact edited as a partner: saving writes the vehicle, its partner record and
    /// its owner link.
    /// </summary>
    public sealed class PartnerVehicleEdit : ContactVehicle
    {
        public PartnerVehicleLink PartnerVehicleLink { get; private set; } = new PartnerVehicleLink();

        public int IDPartnerType { get; private set; } = 3200;

        /// <summary>
        /// Gets a value indicating whether the KM state was changed since the vehicle was loaded.
        /// </summary>
        public bool KMStateUpdated { get; private set; }

        public static Task<PartnerVehicleEdit> NewAsync(string spz, int idPartnerType)
        {
            return Task.FromResult(new PartnerVehicleEdit { SPZ = spz, IDPartnerType = idPartnerType });
        }

        public static async Task<PartnerVehicleEdit> GetAsync(int idContact)
        {
            PartnerVehicleEdit vehicle = await GetAsync<PartnerVehicleEdit>(idContact);
            vehicle.KMStateUpdated = false;
            vehicle.PartnerVehicleLink = await Db.FirstAsync<PartnerVehicleLink>(
                "SELECT po.IDPartner AS IDPartnerOwner, o.IDContact AS IDContactOwner, o.IDObjectType AS IDContactTypeOwner, o.Name AS OwnerName"
                + " FROM Partner pv JOIN PartnerLink l ON l.IDPartner = pv.IDPartner AND l.IDPartnerLinkType = 3201"
                + " JOIN Partner po ON po.IDPartner = l.IDPartnerLinked JOIN Contact o ON o.IDContact = po.IDContact"
                + " WHERE pv.IDContact = @idContact AND pv.IDObjectType = @IDPartnerType", new { idContact, vehicle.IDPartnerType }) ?? new PartnerVehicleLink();
            return vehicle;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            KMStateUpdated |= propertyName == nameof(KMState);
        }

        protected override async Task InsertAsync()
        {
            await base.InsertAsync();
            await SaveOwnerLinkAsync();
        }

        protected override async Task UpdateAsync()
        {
            await base.UpdateAsync();
            await SaveOwnerLinkAsync();
        }

        /// <summary>
        /// Writes the vehicle's partner record and links it to the owner's partner, found by the
        /// owner's contact when only that is known.
        /// </summary>
        private async Task SaveOwnerLinkAsync()
        {
            int idPartner = await SavePartnerAsync(IDPartnerType, true);
            PartnerVehicleLink link = PartnerVehicleLink;
            if (link.IDPartnerOwner == int.MinValue && link.IDContactOwner != int.MinValue)
            {
                link.IDPartnerOwner = await Db.FirstAsync<int?>("SELECT IDPartner FROM Partner WHERE IDContact = @IDContactOwner AND IDObjectType = 3010", link) ?? int.MinValue;
            }
            if (link.IDPartnerOwner != int.MinValue)
            {
                var args = new { idPartner, link.IDPartnerOwner };
                await Db.ExecuteAsync("DELETE FROM PartnerLink WHERE IDPartner = @idPartner AND IDPartnerLinkType = 3201", args);
                await Db.ExecuteAsync("INSERT INTO PartnerLink (IDPartner, IDPartnerLinked, IDPartnerLinkType) VALUES (@idPartner, @IDPartnerOwner, 3201)", args);
            }
        }
    }
}
