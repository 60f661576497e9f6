using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Extensions;
using AvalancheX.Threading;
using System;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.BELSADEX.Doc;
using VELVITO.ViewModels.BELSADEX.Properties;
using static AvalancheX.Client.Components.MessageSupport;

namespace VELVITO.ViewModels.BELSADEX.Doc
{
    /// <summary>
    /// Represents view model backing the [DocQuickSearch] view.
    /// </summary>
    public sealed class DocQuickSearchViewModel : ViewModelBase<DocQuickSearchViewModel.QuickSearchModel>
    {
        /// <summary>
        /// Gets the command to perform a search.
        /// </summary>
        public AsyncCommand SearchCommand { get; private set; }

        /// <summary>
        /// Gets or sets the IDs of the selected documents if the user explicitely selected several documents in a grid while filtering.
        /// </summary>
        /// <value>The IDs of the selected documents if the user explicitely selected several documents in a grid while filtering.</value>
        public string DocIDs { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether quick search considers planned activities and their closings.
        /// </summary>
        /// <value>
        ///   <c>true</c> if quick search considers planned activities and their closings; otherwise, <c>false</c>.
        /// </value>
        public bool HasWorkPlan { get; private set; }

        /// <summary>
        /// Gets or sets a list of the IDs of document object types that should be included by quick search.
        /// </summary>
        /// <value>A list of the IDs of document object types that should be included by quick search.</value>
        public int[] IDObjectTypeList { get; private set; }

        /// <summary>
        /// Gets or sets a list of the IDs of document states that should be included by quick search.
        /// </summary>
        /// <value>A list of the IDs of document states that should be included by quick search.</value>
        public int[] IDStateList { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the view backing this view model is being used for filtering documents (hiding the quick search dialog).
        /// </summary>
        /// <value>
        ///   <c>true</c> if the view backing this view model is being used for filtering documents (hiding the quick search dialog); otherwise, <c>false</c>.
        /// </value>
        public bool IsInFilteringMode { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether a usual document's general information sub-view should be opened right after the document was unambiguously found.
        /// </summary>
        /// <value>
        ///   <c>true</c> if a usual document's general information sub-view should be opened right after the document was unambiguously found; otherwise, <c>false</c>.
        /// </value>
        public bool ShouldOpenView { get; private set; }

        /// <summary>
        /// Occurs when an unique document is found.
        /// </summary>
        public event AsyncEventHandler ResultFound;

        /// <summary>
        /// Occurs when the set of documents matching the searching criteria is not empty or contains more than one document.
        /// </summary>
        public event AsyncEventHandler ResultsFound;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocQuickSearchViewModel"/> class.
        /// </summary>
        /// <param name="exceptionHandler">The exception handler.</param>
        /// <param name="viewService">The view service.</param>
        public DocQuickSearchViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
            // The command is tied to the command manager so CanSearch is re-evaluated as the busy
            // state and the searched text change.
            SearchCommand = new AsyncCommand(Search, CanSearch, string.Empty, CommandManager);
        }

        /// <summary>
        /// Initializes the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        protected override void InitializeParameters(ParameterMap parameters)
        {
            HasWorkPlan = parameters.GetValue("HasWorkPlan", false);
            IDObjectTypeList = parameters.GetValue("IDObjectTypeList", Array.Empty<int>());
            IDStateList = parameters.GetValue("IDStateList", Array.Empty<int>());
            IsInFilteringMode = parameters.GetValue("IsInFilteringMode", false);
            ShouldOpenView = parameters.GetValue("ShouldOpenView", true);
        }

        /// <summary>
        /// Loads the model core.
        /// </summary>
        /// <returns>The task.</returns>
        protected override Task LoadModelCore()
        {
            Model = new QuickSearchModel
            {
                SearchedText = Parameters.GetValue("SearchedText", string.Empty)
            };

            return Task.CompletedTask;
        }

        /// <summary>
        /// Search needs at least two characters; a null model or null text makes the lifted
        /// comparison false, so the command stays disabled.
        /// </summary>
        private bool CanSearch() => !IsBusy && Model?.SearchedText?.Length >= 2;

        private async Task Search()
        {
            string docIDs = string.Empty;

            // The busy block covers only the server call, so CanSearch reports false while it runs
            // and a second search cannot start.
            using (BusyBlock)
            {
                // int.MinValue is passed as the "not specified" marker, the same sentinel this
                // class uses for IDs; the result is an XML string listing the matching Doc
                // elements.
                docIDs = await DocQuickSearch.ExecuteAsync
                (
                    Model.SearchedText,
                    ApplicationContext.User.Identity.IDOwner,
                    int.MinValue,
                    IDStateList,
                    IDObjectTypeList,
                    HasWorkPlan
                );
            }

            // An empty or null result is treated as an empty Docs root, so the count below is zero
            // instead of Parse throwing.
            var docs = string.IsNullOrEmpty(docIDs) ? new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("Docs")) : System.Xml.Linq.XDocument.Parse(docIDs);
            int docCount = docs.Descendants("Doc").Count();

            // Outside filtering mode the user is led to one document; in filtering mode the caller
            // receives either one document or the whole ID list through events.
            if (!IsInFilteringMode)
            {
                if (docCount == 0)
                {
                    // The previous selection is reset so a failed search does not leave the last
                    // found document in the model.
                    Clear();

                    await AddMessageAsync(MessageType.Warning, Resources.DocNotFound);
                }
                else if (docCount == 1)
                {
                    var doc = docs.Descendants("Doc").First();
                    int idDoc = System.Xml.XmlConvert.ToInt32(doc.Attribute("IDDoc").Value);
                    int idObjectType = System.Xml.XmlConvert.ToInt32(doc.Attribute("IDObjectType").Value);
                    var workPlanDate = doc.Attribute("WorkPlanDate");

                    // A missing or empty WorkPlanDate attribute becomes DateTime.MinValue, the
                    // model's "no date" value.
                    DateTime workPlanDateValue = string.IsNullOrEmpty(workPlanDate?.Value)
                        ? DateTime.MinValue
                        : System.Xml.XmlConvert.ToDateTime(workPlanDate.Value, System.Xml.XmlDateTimeSerializationMode.Local);

                    await HandleResult(idDoc, idObjectType, workPlanDateValue);
                }
                else
                {
                    // Several matches open the DocInfo picker with the raw XML ID list and the
                    // same search settings, so it can show the same set.
                    var parameters = new ParameterMap
                    {
                        {"DocIDs", docIDs },
                        {"SearchedText", Model.SearchedText },
                        {"IDObjectTypeList", IDObjectTypeList },
                        {"IDStateList", IDStateList },
                        {"HasWorkPlan", HasWorkPlan },
                        {"ShouldOpenView", ShouldOpenView },
                    };

                    var criteria = new ViewCriteria("DocInfo", parameters);

                    var result = await ViewService.ShowView<DocInfo>(criteria);

                    // A null result means the picker was closed without a choice, and the model is
                    // left unchanged.
                    if (result != null)
                    {
                        await HandleResult(result.IDDoc, result.IDObjectType, result.WorkPlanDate);
                    }
                }
            }
            else
            {
                // In filtering mode a single match is stored directly without opening any view,
                // even when ShouldOpenView is true.
                if (docCount == 1)
                {
                    var doc = docs.Descendants("Doc").First();
                    int idDoc = System.Xml.XmlConvert.ToInt32(doc.Attribute("IDDoc").Value);
                    int idObjectType = System.Xml.XmlConvert.ToInt32(doc.Attribute("IDObjectType").Value);
                    var workPlanDate = doc.Attribute("WorkPlanDate");

                    DateTime workPlanDateValue = string.IsNullOrEmpty(workPlanDate?.Value)
                        ? DateTime.MinValue
                        : System.Xml.XmlConvert.ToDateTime(workPlanDate.Value, System.Xml.XmlDateTimeSerializationMode.Local);

                    Model.IDDoc = idDoc;
                    Model.IDDocType = idObjectType;
                    Model.WorkPlanDate = workPlanDateValue;

                    await RaiseResultFound();
                }
                else
                {
                    // Zero or several matches both end here; DocIDs keeps the raw XML so listeners
                    // can filter by it, and the single-document fields are reset.
                    DocIDs = docIDs;
                    Clear();

                    await RaiseResultsFound();
                }
            }
        }

        /// <summary>
        /// Resets the selection to the sentinel values the model starts with.
        /// </summary>
        private void Clear()
        {
            Model.IDDoc = int.MinValue;
            Model.IDDocType = int.MinValue;
            Model.WorkPlanDate = DateTime.MinValue;
        }

        /// <summary>
        /// Only object type 10003 maps to a URL here; every other type yields an empty string,
        /// which OpenView treats as "no view".
        /// </summary>
        private string GetUrl(int idDoc, int idObjectType)
        {
            if (idObjectType == 10003)
            {
                return string.Format("/sale/orderout/{0}", idDoc);
            }

            return string.Empty;
        }

        /// <summary>
        /// The view is opened before the model is updated, so ResultFound fires only after OpenView
        /// has completed.
        /// </summary>
        private async Task HandleResult(int idDoc, int idObjectType, DateTime workPlanDate)
        {
            if (ShouldOpenView)
            {
                await OpenView(idDoc, idObjectType);
            }

            Model.IDDoc = idDoc;
            Model.IDDocType = idObjectType;
            Model.WorkPlanDate = workPlanDate;

            await RaiseResultFound();
        }

        private async Task OpenView(int idDoc, int idObjectType)
        {
            var url = GetUrl(idDoc, idObjectType);

            var parameters = new ParameterMap
            {
                {"Url", url },
            };

            var criteria = new ViewCriteria("WebBrowser", parameters);

            if (!string.IsNullOrEmpty(url))
            {
                await ViewService.ShowView(criteria);
            }
            else
            {
                await AddMessageAsync(MessageType.Warning, string.Format("TODO IDObjectType {0}", idObjectType));
            }
        }

        /// <summary>
        /// The handler is awaited, so the search does not finish until the subscribers have.
        /// </summary>
        private async Task RaiseResultFound()
        {
            if (ResultFound != null)
            {
                await ResultFound(this, EventArgs.Empty);
            }
        }

        private async Task RaiseResultsFound()
        {
            if (ResultsFound != null)
            {
                await ResultsFound(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Represents model backing the view with a quick search dialog.
        /// </summary>
        public sealed class QuickSearchModel : ObservableBase
        {
            /// <summary>
            /// Gets or sets the ID of the selected document.
            /// </summary>
            /// <value>The ID of the selected document.</value>
            public int IDDoc
            {
                get { return _idDoc; }
                set { SetProperty(ref _idDoc, value); }
            }

            /// <summary>
            /// Gets or sets the ID of the selected document object type.
            /// </summary>
            /// <value>The ID of the selected document object type.</value>
            public int IDDocType
            {
                get { return _idDocType; }
                set { SetProperty(ref _idDocType, value); }
            }

            /// <summary>
            /// Gets or sets the text to search for.
            /// </summary>
            /// <value>The text to search for.</value>
            public string SearchedText
            { 
                get { return _searchedText; }
                set { SetProperty(ref _searchedText, value); }
            }

            /// <summary>
            /// Gets or sets the document's work plan date.
            /// </summary>
            /// <value>The work plan date.</value>
            public DateTime WorkPlanDate
            {
                get { return _workPlanDate; }
                set { SetProperty(ref _workPlanDate, value); }
            }

            /// <summary>
            /// int.MinValue and DateTime.MinValue mean "nothing selected"; Clear restores the same
            /// values.
            /// </summary>
            private int _idDoc = int.MinValue;
            private int _idDocType = int.MinValue;
            private string _searchedText = string.Empty;
            private DateTime _workPlanDate = DateTime.MinValue;
         }
    }
}
