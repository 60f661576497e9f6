using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Doc
{
    /// <summary>
    /// A document as lists show it (a row of view DocInfo).
    /// </summary>
    public sealed class DocInfo
    {
        public int IDDoc { get; private set; } = int.MinValue;

        public int IDObjectType { get; private set; } = int.MinValue;

        public string DocNumber { get; private set; } = string.Empty;

        public DateTime DocDate { get; private set; }

        public int IDState { get; private set; } = int.MinValue;

        public string CustomerName { get; private set; } = string.Empty;

        public int IDWorkFlag { get; private set; } = int.MinValue;

        public int IDContactWebShopSetting { get; private set; } = int.MinValue;

        /// <summary>
        /// Gets the day of the document's first planned work, DateTime.MinValue when none.
        /// </summary>
        public DateTime WorkPlanDate { get; private set; }
    }

    public sealed class DocInfoCollection : List<DocInfo>
    {
        public static DocInfoCollection Empty()
        {
            return new DocInfoCollection();
        }

        /// <summary>
        /// Gets the documents listed as &lt;Doc IDDoc=".."/&gt; elements, in their order.
        /// </summary>
        public static async Task<DocInfoCollection> GetAsync(string docsXml)
        {
            int[] ids = XDocument.Parse(docsXml).Descendants("Doc").Select(i => XmlConvert.ToInt32(i.Attribute("IDDoc").Value)).ToArray();
            DocInfoCollection collection = await QueryAsync("IDDoc IN @ids", new { ids });
            collection.Sort((a, b) => Array.IndexOf(ids, a.IDDoc) - Array.IndexOf(ids, b.IDDoc));
            return collection;
        }

        /// <summary>
        /// Gets the documents that meet the condition, the newest first.
        /// </summary>
        internal static async Task<DocInfoCollection> QueryAsync(string condition, object args)
        {
            DocInfoCollection collection = new DocInfoCollection();
            collection.AddRange(await Db.QueryAsync<DocInfo>("SELECT * FROM DocInfo WHERE " + condition + " ORDER BY DocDate DESC, IDDoc DESC", args));
            return collection;
        }
    }

    public static class DocQuickSearch
    {
        /// <summary>
        /// Finds the owner's documents (of the branch when given) whose number, customer name or
        /// vehicle plate contains the text, of the states and object types when given (else all but
        /// deleted ones), with planned work only when asked; gives back
        /// &lt;Docs&gt;&lt;Doc IDDoc IDObjectType [WorkPlanDate]/&gt;&lt;/Docs&gt;.
        /// </summary>
        public static async Task<string> ExecuteAsync(string text, int idOwner, int idBranch, int[] idStateList, int[] idObjectTypeList, bool hasWorkPlan)
        {
            var args = new { Pattern = "%" + text + "%", idOwner, idBranch, AnyState = idStateList.Length == 0, idStateList, AnyType = idObjectTypeList.Length == 0, idObjectTypeList, hasWorkPlan };
            DocInfoCollection docs = await DocInfoCollection.QueryAsync("IDOwner = @idOwner AND (@idBranch IS NULL OR IDBranch = @idBranch)"
                + " AND (DocNumber LIKE @Pattern OR CustomerName LIKE @Pattern OR VehicleSPZ LIKE @Pattern) AND (@AnyState AND IDState <> -1 OR IDState IN @idStateList)"
                + " AND (@AnyType OR IDObjectType IN @idObjectTypeList) AND (NOT @hasWorkPlan OR WorkPlanDate IS NOT NULL)", args);
            return new XElement("Docs", docs.Select(i => new XElement("Doc", new XAttribute("IDDoc", i.IDDoc), new XAttribute("IDObjectType", i.IDObjectType),
                i.WorkPlanDate == DateTime.MinValue ? null : new XAttribute("WorkPlanDate", XmlConvert.ToString(i.WorkPlanDate, XmlDateTimeSerializationMode.Unspecified))))).ToString();
        }
    }
}
