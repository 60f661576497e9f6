/*
 * Shows information about a set of documents whose IDs arrive as an XML string, through either the
 * "DocIDs" parameter or LoadModelAsync(string). LoadModelCore parses that string and calls
 * DocInfoCollection.GetAsync only when it contains at least one Doc element. Otherwise it uses an
 * empty collection. State names and per-document links are resolved for display from the state
 * dial and the object type.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Interfaces;
using AvalancheX.Extensions;
using AvalancheX.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using VELVITO.Library.Core;
using VELVITO.Library.BELSADEX.Doc;

namespace VELVITO.ViewModels.BELSADEX.Doc
{
    public sealed class DocInfoViewModel : ViewModelBase<DocInfoCollection>
    {
        private DocInfo _currentDocInfo;

        public DocInfo CurrentDocInfo
        {
            get { return _currentDocInfo; }
            set { SetProperty(ref _currentDocInfo, value); }
        }

        public string DocIDs { get; private set; }

        public ObjectType ObjectTypeDial => (ObjectType)DialContainer.GetDial("ObjectTypeX");

        public Dial StateDial => (Dial)DialContainer.GetDial("StateX");

        public DocInfoViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
        }

        protected override string[] GetRequiredDialCodes()
        {
            return ["ObjectTypeX", "StateX"];
        }

        protected override void InitializeParameters(ParameterMap parameters)
        {
            DocIDs = parameters.GetValue<string, object, string>("DocIDs", string.Empty);
        }

        protected override async Task LoadModelCore()
        {
            // A null or empty DocIDs becomes a bare Docs root with no Doc children, which leads to
            // the empty-collection branch. A string that is not XML makes XDocument.Parse throw.
            XDocument docIDsCriteria = string.IsNullOrEmpty(DocIDs) ? new XDocument(new XElement("Docs")) : XDocument.Parse(DocIDs);

            DocInfoCollection docInfos = !docIDsCriteria.Descendants("Doc").Any()
                ? DocInfoCollection.Empty()
                : await DocInfoCollection.GetAsync(DocIDs);

            Model = docInfos;
        }

        public string GetStateName(int idState)
        {
            return StateDial.GetEntry("ID", idState)?.Name ?? string.Empty;
        }

        public string GetUrl(DocInfo obj)
        {
            // Only object type 10003 gets a link, built from IDDoc; for example, IDDoc 42 gives
            // "/sale/orderout/42". Every other type gets an empty string.
            if (obj.IDObjectType == 10003)
            {
                return $"/sale/orderout/{obj.IDDoc}";
            }
            else
            {
                return string.Empty;
            }
        }

        public async Task LoadModelAsync(string docIDs)
        {
            // DocIDs is replaced before reloading because LoadModelCore reads this property rather
            // than the parameter map.
            DocIDs = docIDs;
            await LoadModelAsync();
        }
    }
}
