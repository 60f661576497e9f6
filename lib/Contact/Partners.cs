using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using VELVITO.Library.Data;

namespace VELVITO.Library.Contact
{
    /// <summary>
    /// A contact with its customer partner (type 3010).
    /// </summary>
    public sealed class PartnerInfo
    {
        public int IDContact { get; private set; } = int.MinValue;

        public int IDObjectType { get; private set; } = int.MinValue;

        public string Name { get; private set; } = string.Empty;

        public int IDPartner { get; private set; } = int.MinValue;
    }

    public sealed class PartnerInfoCollection : List<PartnerInfo>
    {
        public static PartnerInfoCollection Empty()
        {
            return new PartnerInfoCollection();
        }

        /// <summary>
        /// Gets the contacts listed as &lt;Contact IDContact=".."/&gt; elements, in their order.
        /// </summary>
        public static async Task<PartnerInfoCollection> GetAsync(string contactsXml)
        {
            int[] ids = XDocument.Parse(contactsXml).Descendants("Contact").Select(i => XmlConvert.ToInt32(i.Attribute("IDContact").Value)).ToArray();
            List<PartnerInfo> rows = await Db.QueryAsync<PartnerInfo>(
                "SELECT c.IDContact, c.IDObjectType, c.Name, p.IDPartner FROM Contact c LEFT JOIN Partner p ON p.IDContact = c.IDContact AND p.IDObjectType = 3010 WHERE c.IDContact IN @ids",
                new { ids });
            PartnerInfoCollection collection = new PartnerInfoCollection();
            collection.AddRange(rows.OrderBy(i => Array.IndexOf(ids, i.IDContact)));
            return collection;
        }
    }

    public static class PartnerQuickSearch
    {
        /// <summary>
        /// Finds the contacts whose name or registration number contains the text, of the allowed
        /// partner types and object types when given, leaving out the excluded registration
        /// numbers; gives back &lt;Contacts&gt;&lt;Contact IDContact IDObjectType ContactName/&gt;&lt;/Contacts&gt;.
        /// </summary>
        public static async Task<string> ExecuteAsync(string text, int[] allowedRoles, int[] allowedObjectTypes, string[] numIDExcluded)
        {
            var args = new
            {
                Pattern = "%" + text + "%",
                AnyRole = allowedRoles == null || allowedRoles.Length == 0,
                Roles = allowedRoles ?? [],
                AnyType = allowedObjectTypes == null || allowedObjectTypes.Length == 0,
                Types = allowedObjectTypes ?? [],
                Excluded = numIDExcluded ?? []
            };
            List<PartnerInfo> rows = await Db.QueryAsync<PartnerInfo>(
                "SELECT c.IDContact, c.IDObjectType, c.Name FROM Contact c WHERE (c.Name LIKE @Pattern OR c.NumID LIKE @Pattern)"
                + " AND (@AnyRole OR EXISTS (SELECT 1 FROM Partner p WHERE p.IDContact = c.IDContact AND p.IDObjectType IN @Roles))"
                + " AND (@AnyType OR c.IDObjectType IN @Types) AND COALESCE(c.NumID, '') NOT IN @Excluded ORDER BY c.Name",
                args);
            return new XElement("Contacts", rows.Select(i => new XElement("Contact",
                new XAttribute("IDContact", i.IDContact), new XAttribute("IDObjectType", i.IDObjectType), new XAttribute("ContactName", i.Name)))).ToString();
        }
    }

    public static class PartnerVehicleQuickSearch
    {
        /// <summary>
        /// Finds the vehicles whose plate contains the text (spaces left out); gives back
        /// &lt;Contacts&gt;&lt;Contact IDContact IDContactOwner SPZ/&gt;&lt;/Contacts&gt;.
        /// </summary>
        public static async Task<string> ExecuteAsync(string spz)
        {
            List<int> ids = await Db.QueryAsync<int>("SELECT IDContact FROM Contact WHERE IDObjectType = 1200 AND REPLACE(SPZ, ' ', '') LIKE @Pattern",
                new { Pattern = "%" + (spz ?? string.Empty).Replace(" ", string.Empty) + "%" });
            return new XElement("Contacts", (await PartnerVehicleInfoCollection.GetAsync(ids.ToArray(), int.MinValue)).Select(i => new XElement("Contact",
                new XAttribute("IDContact", i.IDContact), new XAttribute("IDContactOwner", i.IDContactOwner), new XAttribute("SPZ", i.SPZ)))).ToString();
        }
    }

    /// <summary>
    /// A vehicle contact as a list shows it.
    /// </summary>
    public class ContactVehicleInfo
    {
        public int IDContact { get; protected set; } = int.MinValue;

        public string SPZ { get; protected set; } = string.Empty;

        public int IDVehicleKind { get; protected set; } = int.MinValue;
    }

    /// <summary>
    /// A vehicle with its owner (the partner linked by type 3201).
    /// </summary>
    public sealed class PartnerVehicleInfo : ContactVehicleInfo
    {
        public int IDContactOwner { get; private set; } = int.MinValue;

        public string OwnerName { get; private set; } = string.Empty;

        /// <summary>
        /// Reads this vehicle again from the database.
        /// </summary>
        public async Task ReloadPartnerAsync()
        {
            PartnerVehicleInfo info = (await PartnerVehicleInfoCollection.GetAsync([IDContact], int.MinValue)).First();
            SPZ = info.SPZ;
            IDVehicleKind = info.IDVehicleKind;
            IDContactOwner = info.IDContactOwner;
            OwnerName = info.OwnerName;
        }
    }

    public sealed class PartnerVehicleInfoCollection : List<PartnerVehicleInfo>
    {
        public static PartnerVehicleInfoCollection Empty()
        {
            return new PartnerVehicleInfoCollection();
        }

        /// <summary>
        /// Gets the vehicles of the list, only those of the owner when one is given.
        /// </summary>
        public static async Task<PartnerVehicleInfoCollection> GetAsync(int[] idContactList, int idContactOwner)
        {
            PartnerVehicleInfoCollection collection = new PartnerVehicleInfoCollection();
            collection.AddRange(await Db.QueryAsync<PartnerVehicleInfo>(
                "SELECT v.IDContact, v.SPZ, v.IDVehicleKind, o.IDContact AS IDContactOwner, o.Name AS OwnerName FROM Contact v"
                + " LEFT JOIN Partner pv ON pv.IDContact = v.IDContact AND pv.IDObjectType = 3200"
                + " LEFT JOIN PartnerLink l ON l.IDPartner = pv.IDPartner AND l.IDPartnerLinkType = 3201"
                + " LEFT JOIN Partner po ON po.IDPartner = l.IDPartnerLinked LEFT JOIN Contact o ON o.IDContact = po.IDContact"
                + " WHERE v.IDContact IN @idContactList AND (@idContactOwner IS NULL OR o.IDContact = @idContactOwner) ORDER BY v.SPZ",
                new { idContactList, idContactOwner }));
            return collection;
        }
    }

    /// <summary>
    /// A partner record of a contact: its partner type (IDObjectType) and whether it is selected.
    /// </summary>
    public sealed class Partner
    {
        public int IDPartner { get; private set; } = int.MinValue;

        public int IDObjectType { get; private set; } = int.MinValue;

        public bool Selected { get; private set; }
    }

    public static class PartnerCollection
    {
        /// <summary>
        /// Gets the partner records of the contact; each other argument, when given, narrows them:
        /// the contact's object type, the partner type, the partner, a partner they are linked to
        /// by the link type, and only the selected ones.
        /// </summary>
        public static async Task<IEnumerable<Partner>> GetAsync(int idContact, int idContactType, int idPartnerType, int idPartner, int idPartnerLinked, int idPartnerLinkType, bool onlySelected)
        {
            return await Db.QueryAsync<Partner>(
                "SELECT p.IDPartner, p.IDObjectType, p.Selected FROM Partner p JOIN Contact c ON c.IDContact = p.IDContact WHERE p.IDContact = @idContact"
                + " AND COALESCE(@idContactType, c.IDObjectType) = c.IDObjectType AND COALESCE(@idPartnerType, p.IDObjectType) = p.IDObjectType"
                + " AND COALESCE(@idPartner, p.IDPartner) = p.IDPartner AND (@onlySelected = 0 OR p.Selected = 1) AND (@idPartnerLinked IS NULL OR EXISTS"
                + " (SELECT 1 FROM PartnerLink l WHERE l.IDPartner = p.IDPartner AND l.IDPartnerLinked = @idPartnerLinked AND COALESCE(@idPartnerLinkType, l.IDPartnerLinkType) = l.IDPartnerLinkType))",
                new { idContact, idContactType, idPartnerType, idPartner, idPartnerLinked, idPartnerLinkType, onlySelected });
        }
    }

    /// <summary>
    /// Which side of a partner's links to read: where it links to others, where others link to
    /// it, or both.
    /// </summary>
    public enum PartnerLinkDirection
    {
        Linked,
        Linking,
        Both
    }

    /// <summary>
    /// A link of a partner: its type and the contact of the partner on the other side.
    /// </summary>
    public sealed class PartnerLinkInfo
    {
        public int IDPartnerLinkType { get; private set; } = int.MinValue;

        public int IDContact { get; private set; } = int.MinValue;
    }

    public static class PartnerLinkCollection
    {
        /// <summary>
        /// Gets the partner's links in the direction, each with the contact on its other side.
        /// </summary>
        public static async Task<IEnumerable<PartnerLinkInfo>> GetAsync(int idPartner, PartnerLinkDirection direction)
        {
            return await Db.QueryAsync<PartnerLinkInfo>(
                "SELECT l.IDPartnerLinkType, p.IDContact FROM PartnerLink l JOIN Partner p ON p.IDPartner = CASE WHEN l.IDPartner = @idPartner THEN l.IDPartnerLinked ELSE l.IDPartner END"
                + " WHERE (@linked AND l.IDPartner = @idPartner) OR (@linking AND l.IDPartnerLinked = @idPartner) ORDER BY l.IDPartnerLink",
                new { idPartner, linked = direction != PartnerLinkDirection.Linking, linking = direction != PartnerLinkDirection.Linked });
        }
    }
}
