using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AvalancheX.Client;
using VELVITO.Library.BELSADEX.Doc;

namespace VELVITO.Library.Doc
{
    /// <summary>
    /// What the document browser looks for: empty lists and DateTime.MinValue leave a part open.
    /// </summary>
    public sealed class DocExtBrowserFilter
    {
        public List<int> IDDocObjectTypeTable { get; set; } = [];

        public List<int> IDStateTable { get; set; } = [];

        public DateTime DocDateFrom { get; set; }

        public DateTime DocDateTo { get; set; }
    }

    /// <summary>
    /// Browses the signed-in owner's documents of a type (its ObjectTypeX code; empty for all).
    /// </summary>
    public sealed class DocExtBrowser : ObservableBase
    {
        private DocInfoCollection _docInfoCollection = DocInfoCollection.Empty();

        public int IDOwner { get; private set; }

        public string DocTypeCode { get; private set; }

        public DocExtBrowserFilter Filter { get; } = new DocExtBrowserFilter();

        public DocInfoCollection DocInfoCollection { get => _docInfoCollection; private set => SetProperty(ref _docInfoCollection, value); }

        public static DocExtBrowser Get(string docTypeCode)
        {
            return new DocExtBrowser { IDOwner = ApplicationContext.User.Identity.IDOwner, DocTypeCode = docTypeCode ?? string.Empty };
        }

        /// <summary>
        /// Gets a value indicating whether the filter can be searched: its date range does not end
        /// before it starts.
        /// </summary>
        public bool CanSearch()
        {
            return Filter.DocDateFrom == DateTime.MinValue || Filter.DocDateTo == DateTime.MinValue || Filter.DocDateFrom.Date <= Filter.DocDateTo.Date;
        }

        /// <summary>
        /// Lists the documents that match the filter, all but deleted ones when no state is given.
        /// </summary>
        public async Task SearchAsync()
        {
            var args = new
            {
                IDOwner, DocTypeCode, AnyType = Filter.IDDocObjectTypeTable.Count == 0, Filter.IDDocObjectTypeTable, AnyState = Filter.IDStateTable.Count == 0, Filter.IDStateTable,
                Filter.DocDateFrom, Filter.DocDateTo
            };
            DocInfoCollection = await DocInfoCollection.QueryAsync("IDOwner = @IDOwner AND (@DocTypeCode = '' OR IDObjectType IN (SELECT ID FROM Dial WHERE DialCode = 'ObjectTypeX' AND Code = @DocTypeCode))"
                + " AND (@AnyType OR IDObjectType IN @IDDocObjectTypeTable) AND (@AnyState AND IDState <> -1 OR IDState IN @IDStateTable)"
                + " AND date(DocDate) >= date(COALESCE(@DocDateFrom, DocDate)) AND date(DocDate) <= date(COALESCE(@DocDateTo, DocDate))", args);
        }
    }
}
