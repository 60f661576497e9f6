/*
 * Loads work plans for a date range and saves each user edit through one of three paths. It runs
 * standalone, or in flow mode when a FlowWorkCollection arrives as a view parameter. In flow mode,
 * UpdateWorkPlanItems copies the flow works into each loaded model. UpdateFlowWorkAsync later
 * writes the model edits back into those flow works and their parent document. SaveWorkPlanAsync
 * keeps flow-bound plans in memory, sends simple plans straight to a server update, and creates,
 * updates or deletes order-out-backed plans otherwise. Partner and vehicle lookups run a quick
 * search, take a single hit directly, open a picker for several hits, and warn or offer creation
 * when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Tools;
using VELVITO.Library.Contact;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.Core;
using VELVITO.Library.Doc;
using VELVITO.Library.Sale;
using BRATEREX.Library.Core;
using BRATEREX.Library.BELSADEX.Doc;
using BELSADEXDocProperties = BRATEREX.Library.BELSADEX.Properties;
using BELSADEXSaleProperties = VELVITO.ViewModels.BELSADEX.Properties;
using OrderOut = VELVITO.Library.BELSADEX.Sale.OrderOut;
using WorkPlan = VELVITO.Library.BELSADEX.Sale.WorkPlan;
using WorkPlanUpdate = VELVITO.Library.BELSADEX.Sale.WorkPlanUpdate;

namespace VELVITO.ViewModels.BELSADEX.Sale
{
    #region *** Base View Model ***

    public sealed class WorkPlanViewModel : ViewModelBase<WorkPlanCollection>
    {
        #region  *** Construnctors ***

        public WorkPlanViewModel(IExceptionHandler exceptionHandler, IViewService viewService) : base(exceptionHandler, viewService) { }

        #endregion

        #region *** Properties ***

        /// <summary>
        /// Start of the loaded range. It defaults to today, and InitFlowWorkCollection can replace
        /// it with the first flow work's start time.
        /// </summary>
        private DateTime _dateFrom = DateTime.Today;
        /// <summary>Gets or sets the active date-from.</summary>
        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set
            {
                SetProperty<DateTime>(ref _dateFrom, value, "DateFrom");
            }
        }

        /// <summary>
        /// End of the loaded range. In flow mode it gets the same value as DateFrom, so both ends
        /// match.
        /// </summary>
        private DateTime _dateTill = DateTime.Today;
        /// <summary>Gets or sets the active date-till.</summary>
        public DateTime DateTill
        {
            get { return _dateTill; }
            set
            {
                SetProperty<DateTime>(ref _dateTill, value, "DateTill");
            }
        }

        /// <summary>
        /// Set only from the FlowWorkCollection parameter. Null means standalone mode, which
        /// IsStandalone and several checks below test.
        /// </summary>
        private FlowWorkCollection _flowWorkCollection = null;
        /// <summary>Gets the flow work connection list.</summary>
        public FlowWorkCollection FlowWorkCollection => _flowWorkCollection;

        /// <summary>Gets a value indicating whether this instance is standalone.</summary>
        public bool IsStandalone => _flowWorkCollection == null;

        /// <summary>Gets a special order out work flag dial <i>OrderOutWorkFlagFullDial</i>.</summary>
        public Dial OrderOutWorkFlagFullDial { get { return (Dial)DialContainer.GetDial(BELSADEXSaleDF.Dial.OrderOutWorkFlagFullDialX); } }

        /// <summary>
        /// Filled on the first read of WorkPlaceWorkSourceList and not rebuilt afterwards, so the
        /// dial filter runs once per view model.
        /// </summary>
        private WorkSourceEntry[] _workPlaceWorkSourceList = null;
        /// <summary>Gets a filtered work source list <i>WorkSourceDial</i> (now only "In house" work source type is supported).</summary>
        public WorkSourceEntry[] WorkPlaceWorkSourceList
        {
            get { return _workPlaceWorkSourceList ?? (_workPlaceWorkSourceList = GetWorkPlaceWorkSourceList()); }
        }

        /// <summary>Gets the work source dial <i>WorkSourceDial</i>.</summary>
        public WorkSourceDial WorkSourceDial
        {
            // The cast expects the container to return a WorkSourceDial for this code. The code is
            // listed in GetRequiredDialCodes, so the dial is loaded completely.
            get { return (WorkSourceDial)DialContainer.GetDial(ConfigurationDF.Dial.WorkSourceDialX); }
        }

        /// <summary>Gets the work source type dial <i>WorkSourceTypeDial</i>.</summary>
        public WorkSourceTypeDial WorkSourceTypeDial
        {
            get { return (WorkSourceTypeDial)DialContainer.GetDial(ConfigurationDF.Dial.WorkSourceTypeDialX); }
        }

        /// <summary>Gets the work type dial <i>WorkTypeDial</i>.</summary>
        public WorkTypeDial WorkTypeDial
        {
            get { return (WorkTypeDial)DialContainer.GetDial(ConfigurationDF.Dial.WorkTypeDialX); }
        }

        #endregion

        #region *** Parameters ***

        /// <summary>
        /// The base calls this with the view parameters. InitFlowWorkCollection reads them through
        /// the inherited Parameters property rather than through the argument.
        /// </summary>
        protected override void InitializeParameters(ParameterMap parameters)
        {
            InitFlowWorkCollection();
        }

        private void InitFlowWorkCollection()
        {
            // Flow mode starts only when the parameter exists and is a FlowWorkCollection. A
            // missing or differently typed value leaves the view standalone.
            if (Parameters.TryGetValue(BELSADEXSaleDF.Parameter.FlowWorkCollection, out object value) && value is FlowWorkCollection fwc)
            {
                var fw = fwc.FirstOrDefault();

                _flowWorkCollection = fwc;

                // DateTime.MinValue counts as "no start time". An empty collection or an unset
                // start keeps the default range of today.
                if ((fw != null) && (fw.DateTimeFrom != DateTime.MinValue))
                {
                    // Assignment runs right to left: DateTill is set first, then DateFrom, and
                    // each setter raises its own change notification.
                    DateFrom = DateTill = fw.DateTimeFrom;
                }
            }
        }

        #endregion

        #region *** GetRequiredDialCodes ***

        /// <summary>Gets required dials when loading the model.</summary>
        /// <returns>Array of dial codes that should be loaded completely.</returns>
        protected override string[] GetRequiredDialCodes()
        {
            // These five dial codes are loaded completely. The dial getters above and
            // GetWorkPlaceWorkSourceList rely on that when they cast or enumerate the dials.
            return new string[] { BELSADEXContactDF.Dial.ContactLocationDialX, BELSADEXSaleDF.Dial.OrderOutWorkFlagFullDialX, ConfigurationDF.Dial.WorkSourceDialX, ConfigurationDF.Dial.WorkSourceTypeDialX, ConfigurationDF.Dial.WorkTypeDialX };
        }

        #endregion

        #region *** LoadModelCore & OnModelChange ***

        /// <summary>
        /// Reloads all plans for the current DateFrom to DateTill range. The new collection then
        /// goes through OnModelChanged.
        /// </summary>
        protected override async Task LoadModelCore()
        {
            Model = await WorkPlanCollection.GetAsync(DateFrom, DateTill);
        }

        protected override void OnModelChanged(WorkPlanCollection oldValue, WorkPlanCollection newValue)
        {
            base.OnModelChanged(oldValue, newValue);

            // In flow mode every reload has to re-apply the flow collection. Otherwise new, edited
            // or deleted flow works would be hidden behind the freshly loaded plans.
            if (_flowWorkCollection != null && newValue != null)
            {
                UpdateWorkPlanItems();
            }
        }

        #endregion

        #region *** Method CanCreateWorkPlan ***

        /// <summary>
        /// Standalone mode always allows new plans. Flow mode allows them only while the flow
        /// collection itself is editable.
        /// </summary>
        public bool CanCreateWorkPlan()
        {
            return ((_flowWorkCollection == null) || !_flowWorkCollection.IsReadOnly);
        }        

        #endregion

        #region *** Method CanDeleteWorkPlan ***

        /// <summary>
        /// The plan must be editable, and then meet any one of these: it is unsaved, it is simple,
        /// it belongs to the current flow collection, or it is in standalone mode with IDStateDoc
        /// equal to 0.
        /// </summary>
        public bool CanDeleteWorkPlan(WorkPlan workPlan)
        {
            return ((workPlan != null) && !workPlan.IsReadOnly
                    && ((workPlan.IsNew) || workPlan.IsSimpleWorkPlan || IsFlowWorkPlan(workPlan) || ((_flowWorkCollection == null) && (workPlan.IDStateDoc == 0))));
        }

        #endregion

        #region *** Method CanEditWorkPlan ***

        /// <summary>
        /// Refuses only null and read-only plans. Unlike the delete check, the mode plays no part
        /// here.
        /// </summary>
        public bool CanEditWorkPlan(WorkPlan workPlan)
        {
            return ((workPlan != null) && !workPlan.IsReadOnly);
        }

        #endregion

        #region *** Method CanChangeWorkPlanWorkSource ***

        /// <summary>
        /// An unchanged work source always passes. After a change, the newly chosen source's entry
        /// must list the plan's work type. Example: an entry with IDWorkTypeList {5, 7} accepts
        /// IDWorkType 7 and rejects 9.
        /// </summary>
        public bool CanChangeWorkPlanWorkSource(WorkPlan workPlan)
        {
            if (workPlan == null || workPlan.IsReadOnly)
                return false;

            if (!workPlan.HasIDWorkSourceChanged)
                return true;

            WorkSourceEntry entry = WorkSourceDial.GetEntry(CommonDF.Column.ID, workPlan.IDWorkSource);

            return entry.IDWorkTypeList.Contains(workPlan.IDWorkType);
        }

        #endregion

        #region *** Method: public async Task<(int idContactVehicle, int idContactOwner, string spz, int kmState, bool kmStateUpdated)> CreatePartnerVehicleAsync(string spz) ***

        /// <summary>
        /// Opens the partner vehicle edit view prefilled with the SPZ. When no PartnerVehicleEdit
        /// comes back, both ids and kmState stay int.MinValue, the flag stays false, and the input
        /// spz is returned unchanged.
        /// </summary>
        public async Task<(int idContactVehicle, int idContactOwner, string spz, int kmState, bool kmStateUpdated)>
            CreatePartnerVehicleAsync(string spz)
        {
            int idContactVehicle = int.MinValue;
            int idContactOwner = int.MinValue;
            int kmState = int.MinValue;
            bool KMStateUpdated = false;

            var parameters = new ParameterMap(2)
            {
                { BELSADEXContactDF.Parameter.IDPartnerType, 3200 },
                { BELSADEXContactDF.Parameter.SPZ, spz }
            };
            ViewCriteria viewCriteria = new ViewCriteria(BELSADEXContactDF.View.PartnerVehicleEdit, parameters);

            // Any result that is not a PartnerVehicleEdit skips the copy and keeps the unresolved
            // defaults.
            if (await ShowView<PartnerVehicleEdit>(viewCriteria) is PartnerVehicleEdit partnerVehicleEdit)
            {
                idContactVehicle = partnerVehicleEdit.IDContact;
                idContactOwner = partnerVehicleEdit.PartnerVehicleLink.IDContactOwner;
                spz = partnerVehicleEdit.SPZ;
                kmState = partnerVehicleEdit.KMState;
                // kmStateUpdated is true only when the view supplied a real KM state, because
                // int.MinValue marks "none" throughout this class.
                KMStateUpdated = (kmState != int.MinValue);
            }

            return (idContactVehicle: idContactVehicle, idContactOwner: idContactOwner, spz: spz, kmState: kmState, kmStateUpdated: KMStateUpdated);
        }
        #endregion

        #region *** Method DeleteFlowWorkPlan ***

        /// <summary>
        /// Deletes a plan that is backed by an order out. The update call receives -1 in the
        /// flow-state position, the same value SaveSimpleWorkPlan sends for deleted plans. The user
        /// is then asked whether to delete the order out too, unless the server's third result says
        /// to skip that question.
        /// </summary>
        private async Task DeleteFlowWorkPlan(WorkPlan workPlan)
        {
            MessageResult confirmationResult = MessageResult.None;

            try
            {
                using (BusyBlock)
                {
                    var (_, _, skipOrderOutDeletion) =
                        await WorkPlanUpdate.ExecuteAsync(workPlan.IDDoc, workPlan.IDFlow, -1, workPlan.RowNumber,
                            workPlan.IDWorkRequirement, workPlan.IDWorkPlan,
                            workPlan.IDWorkType, workPlan.IDWorkSource, workPlan.WorkCode,
                            workPlan.WorkName, workPlan.Description,
                            workPlan.DateTimeFrom, workPlan.DateTimeTill, workPlan.DocNote, false);

                    // The question uses a synchronous handler inside the busy block, so the answer
                    // is known before the plan leaves the model.
                    confirmationResult = skipOrderOutDeletion
                        ? MessageResult.None
                        : await MessageSupport.AddMessageAsync(MessageType.YesNo,
                            BELSADEXSaleProperties.Resources.WorkPlanViewModel_DeleteOrderOutConfirmation, null,
                            MessageHandlerType.Sync);

                    // The plan leaves the model whatever the user answered.
                    Model.RemoveDeletedItem(workPlan);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown before the question leaves confirmationResult at None, and
                // that skips the order out deletion below.
                ExceptionHandler.HandleException(ex, this);
            }

            // Runs after the first busy block has been disposed, so DeleteOrderOut opens its own.
            if (confirmationResult == MessageResult.Yes)
            {
                await DeleteOrderOut(workPlan.IDDoc);
            }
        }
        #endregion

        #region *** Method DeleteOrderOut ***

        /// <summary>
        /// Loads the order out fresh by document id, then deletes and saves it only when
        /// CanDeleteDoc allows, showing an info message; otherwise it shows a warning. Errors go to
        /// the exception handler and are not passed to the caller.
        /// </summary>
        private async Task DeleteOrderOut(int idDoc)
        {
            try
            {
                using (BusyBlock)
                {
                    OrderOut orderOut = await OrderOut.GetAsync(idDoc);

                    if (orderOut.CanDeleteDoc())
                    {
                        orderOut.DeleteDoc();

                        await orderOut.SaveAsync();

                        await MessageSupport.AddMessageAsync(MessageType.OK,
                            BELSADEXSaleProperties.Resources.WorkPlanViewModel_DeleteOrderOutInfo, null,
                            MessageHandlerType.Default);
                    }
                    else
                    {
                        await MessageSupport.AddMessageAsync(MessageType.Warning,
                            BELSADEXSaleProperties.Resources.WorkPlanViewModel_DeleteOrderOutWarning, null,
                            MessageHandlerType.Default);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion

        #region *** Method GetPartnerDataAsync ***

        /// <summary>
        /// Resolves typed text to one contact. The quick search is filtered by a fixed role list
        /// and a fixed object type list. No hit shows a warning, one hit is taken directly, and
        /// several hits open the PartnerInfo picker. An unresolved search returns int.MinValue and
        /// an empty name.
        /// </summary>
        public async Task<(int idContact, string foundContactName)> GetPartnerDataAsync(string contactName)
        {
            int idContact = int.MinValue;
            string foundContactName = string.Empty;
            string contacts = string.Empty;
            int[] allowedRoles = new int[] { 3010 };
            int[] allowedObjectTypes = new int[] { 1001, 1003 };

            using (BusyBlock)
            {
                contacts = await PartnerQuickSearch.ExecuteAsync(contactName, allowedRoles, allowedObjectTypes, null);
            }

            // An empty search result becomes an empty Contacts document, so the count below is
            // zero instead of a parse error. Contact elements are collected at any depth under the
            // root.
            var xContacts = (string.IsNullOrEmpty(contacts) ? new XDocument(new XElement("Contacts")) : XDocument.Parse(contacts)).Descendants("Contact");

            // Count runs the Descendants query over the already parsed document. First below runs
            // it again from the start.
            var count = xContacts.Count();

            if (count == 0)
            {
                await MessageSupport.AddMessageAsync(MessageType.Warning, BELSADEXSaleProperties.Resources.ContactNotFound, null, MessageHandlerType.Default);

            }
            else if (count == 1)
            {
                XElement contact = xContacts.First();
                // Only the IDContact and ContactName attributes are read. XmlConvert parses the id
                // with XML number rules, which do not depend on culture.
                idContact = XmlConvert.ToInt32(contact.Attribute(CommonDF.Attribute.IDContact).Value);
                foundContactName = contact.Attribute("ContactName").Value;
            }
            else
            {
                // The raw XML search result itself is passed as ContactIDs, together with the same
                // filters and the search text, so the picker can offer the same hits.
                var parameters = new ParameterMap(4)
                {
                    { BELSADEXContactDF.Parameter.AllowedObjectTypes, allowedObjectTypes },
                    { BELSADEXSaleDF.Parameter.AllowedRoles, allowedRoles },
                    { ConfigurationDF.Parameter.ContactIDs, contacts },
                    { CoreDF.Parameter.SearchedText, contactName }
                };
                ViewCriteria viewCriteria = new ViewCriteria(BELSADEXContactDF.View.PartnerInfo, parameters);

                // Any other result from the picker keeps the unresolved defaults.
                if (await ShowView<PartnerInfo>(viewCriteria) is PartnerInfo partner)
                {
                    idContact = partner.IDContact;
                    foundContactName = partner.Name;
                }
            }
            return (idContact: idContact, foundContactName: foundContactName);
        }

        #endregion

        #region *** Method GetPartnerVehicleDataAsync ***

        /// <summary>
        /// Same resolution pattern for a vehicle found by SPZ. Here no hit offers to create the
        /// vehicle through CreatePartnerVehicleAsync, and only that path can return a KM state.
        /// </summary>
        public async Task<(int idContactVehicle, int idContactOwner, string foundSPZ, int kmState, bool kmStateUpdated)>
            GetPartnerVehicleDataAsync(string spz)
        {
            string vehicles = string.Empty;

            using (BusyBlock)
            {
                // A null search result becomes an empty string here, so the empty-document
                // fallback below applies to it.
                vehicles = await PartnerVehicleQuickSearch.ExecuteAsync(spz) ?? string.Empty;
            }

            var xContacts = (string.IsNullOrEmpty(vehicles) ? new XDocument(new XElement("Contacts")) : XDocument.Parse(vehicles)).Descendants("Contact");

            var count = xContacts.Count();

            int idContactVehicle = int.MinValue;
            int idContactOwner = int.MinValue;
            string foundSPZ = string.Empty;
            int kmState = int.MinValue;
            bool kmStateUpdated = false;

            if (count == 0)
            {
                var result = await MessageSupport.AddMessageAsync(MessageType.YesNo,
                    BELSADEXSaleProperties.Resources.WorkPlanViewModel_CreatePartnerVehicleConfirmation,
                    null, MessageHandlerType.Sync);

                // The create view opens only on a Yes. Its returned tuple is deconstructed over
                // all five locals, including kmState and kmStateUpdated.
                if (result == MessageResult.Yes)
                {
                    (idContactVehicle, idContactOwner, foundSPZ, kmState, kmStateUpdated) = await CreatePartnerVehicleAsync(spz);
                }
            }
            else if (count == 1)
            {
                XElement contact = xContacts.First();
                idContactVehicle = XmlConvert.ToInt32(contact.Attribute(CommonDF.Attribute.IDContact).Value);
                // With a single hit the owner id also comes from the search XML, while kmState
                // stays int.MinValue.
                idContactOwner = XmlConvert.ToInt32(contact.Attribute(CommonDF.Attribute.IDContactOwner).Value);
                foundSPZ = contact.Attribute(BELSADEXContactDF.Attribute.SPZ).Value;
            }
            else if (count > 1)
            {
                // With several hits, the id of every Contact element is collected and passed with
                // the search text to the vehicle picker page.
                int[] idContactList = xContacts.Select(i => XmlConvert.ToInt32(i.Attribute(CommonDF.Attribute.IDContact).Value)).ToArray();

                var parameters = new ParameterMap(2)
                {
                    { BELSADEXContactDF.Parameter.IDContactList, idContactList },
                    { CoreDF.Parameter.SearchedText, spz }
                };
                ViewCriteria viewCriteria = new ViewCriteria(BELSADEXSaleDF.View.PartnerVehicleInfoPage, parameters);

                if (await ShowView<PartnerVehicleInfo>(viewCriteria) is PartnerVehicleInfo partnerVehicle)
                {
                    idContactVehicle = partnerVehicle.IDContact;
                    idContactOwner = partnerVehicle.IDContactOwner;
                    foundSPZ = partnerVehicle.SPZ;
                }

            }

            return (idContactVehicle: idContactVehicle, idContactOwner: idContactOwner, foundSPZ: foundSPZ, kmState: kmState, kmStateUpdated: kmStateUpdated);
        }
        #endregion

        #region *** Method GetPartnerVehicleDataAsync ***

        /// <summary>
        /// Overload for a known list of ids. It shows the picker without search text and returns
        /// int.MinValue and an empty SPZ unless a vehicle is chosen.
        /// </summary>
        public async Task<(int idContactVehicle, string spz)> GetPartnerVehicleDataAsync(int[] idContactList)
        {
            int idContactVehicle = int.MinValue;
            string spz = string.Empty;

            var parameters = new ParameterMap(1) { { BELSADEXContactDF.Parameter.IDContactList, idContactList } };
            ViewCriteria viewCriteria = new ViewCriteria(BELSADEXSaleDF.View.PartnerVehicleInfoPage, parameters);

            if (await ShowView<PartnerVehicleInfo>(viewCriteria) is PartnerVehicleInfo partnerVehicle)
            {
                idContactVehicle = partnerVehicle.IDContact;
                spz = partnerVehicle.SPZ;
            }

            return (idContactVehicle: idContactVehicle, spz: spz);
        }

        #endregion

        #region *** Method GetWorkTypeCode ***

        /// <summary>
        /// The as cast yields null for a missing entry or one of another type, and both cases
        /// return an empty string rather than null.
        /// </summary>
        public string GetWorkTypeCode(int idWorkType)
        {
            WorkTypeEntry entry = WorkTypeDial.GetEntry(CommonDF.Column.ID, idWorkType) as WorkTypeEntry;

            return (entry?.Code ?? string.Empty);
        }

        #endregion

        #region *** Method GetWorkPlaceWorkSourceList ***

        /// <summary>Gets a <i>WorkSourceDial</i> for work place - i.e. 'In house' work source type.</summary>
        /// <returns>An array of work source entries matching work place condition.</returns>
        private WorkSourceEntry[] GetWorkPlaceWorkSourceList()
        {
            // The dial is read into a local once, so the filter below does not query the dial
            // container again for every work source.
            WorkSourceTypeDial workSourceTypeDial = WorkSourceTypeDial;

            // Keeps work sources whose IDState is not -1 and whose root work source type has ID
            // 2000. The root is found by following IDParent links until int.MinValue. Example:
            // type 2100 with parent 2000, whose own parent is int.MinValue, resolves to 2000 and
            // is kept. First requires every type and parent id to exist in the dial.
            return WorkSourceDial.Where
                (
                    workSource =>
                    {
                        int idWorkSourceType = workSource.IDWorkSourceType;
                        WorkSourceTypeEntry entry = workSourceTypeDial.First(i => i.ID == idWorkSourceType);
                        int idParentWorkSourceType = entry.IDParent;

                        while (idParentWorkSourceType != int.MinValue)
                        {
                            entry = workSourceTypeDial.First(i => i.ID == idParentWorkSourceType);
                            idWorkSourceType = entry.ID;
                            idParentWorkSourceType = entry.IDParent;
                        }

                        return ((workSource.IDState != -1) && (idWorkSourceType == 2000));
                    }
                )
                .ToArray();
        }

        #endregion

        #region *** Method IsFlowWorkPlan ***

        /// <summary>
        /// True when the current flow collection holds a flow work with the same IDWorkPlan. Always
        /// false in standalone mode.
        /// </summary>
        private bool IsFlowWorkPlan(WorkPlan workPlan)
        {
            int idWorkPlan = workPlan.IDWorkPlan;
            var fwc = FlowWorkCollection;

            return (fwc != null) && fwc.Any(i => i.IDWorkPlan == idWorkPlan);
        }

        #endregion

        #region *** Method LoadModelRangeAsync ***

        /// <summary>Loads a new range into the current <i>WorkPlanCollection</i> collection.</summary>
        /// <param name="dateFrom">Date <i>DateFrom</i>.</param>
        /// <param name="dateTill">Date <i>DateTill</i>.</param>
        /// <returns>Task object.</returns>
        public Task LoadModelRangeAsync(DateTime dateFrom, DateTime dateTill)
        {
            // The callback lets FetchAsync pass fetched plans through UpdateAddingWorkPlanItems.
            // The flow overlay and the filtering of deleted items therefore also apply when the
            // range grows. Model must already be loaded.
            Func<WorkPlan[], WorkPlan[]> updateItems = value => UpdateAddingWorkPlanItems(value);

            return Model.FetchAsync(dateFrom, dateTill, updateItems);
        }

        #endregion

        #region *** Method SaveWorkPlanAsync ***

        /// <summary>
        /// The order of checks matters. A plan of the current flow collection, or a new plan in
        /// flow mode, stays in memory even when it is simple. Other simple plans go straight to the
        /// server, and everything else is saved as a standalone order-out-backed plan.
        /// </summary>
        public async Task SaveWorkPlanAsync(WorkPlan workPlan)
        {
            if (IsFlowWorkPlan(workPlan) || (workPlan.IsNew && !IsStandalone))
            {
                SaveCurrentFlowWorkPlan(workPlan);
            }
            else if (workPlan.IsSimpleWorkPlan)
            {
                await SaveSimpleWorkPlan(workPlan);                
            }
            else
            {
                await SaveStandaloneFlowWorkPlan(workPlan);
            }
        }
        #endregion

        #region *** Method SaveCurrentFlowWorkPlan ***

        /// <summary>
        /// Flow-mode saves write nothing to the server, because the edits reach the flow works
        /// later through UpdateFlowWorkAsync. Only a changed note on an existing plan is spread at
        /// once to the loaded plans of the same document.
        /// </summary>
        private void SaveCurrentFlowWorkPlan(WorkPlan workPlan)
        {
            if (!workPlan.IsNew && workPlan.HasDocNoteChanged)
            {
                UpdateWorkPlanDocNote(workPlan.IDDoc, workPlan.DocNote);
            }
        }
        #endregion

        #region *** Method SaveSimpleWorkPlan ***

        /// <summary>
        /// Saves a simple plan through the contact-library WorkPlanUpdate. That call returns the
        /// document id, the plan id and a conflict flag.
        /// </summary>
        private async Task SaveSimpleWorkPlan(WorkPlan workPlan)
        {
            bool isNew = workPlan.IsNew;
            bool isDeleted = workPlan.IsDeleted;
            // New plans send int.MinValue for both ids. Existing plans send IDWorkRequirement, not
            // IDDoc, in the document position.
            int idDoc = isNew ? int.MinValue : workPlan.IDWorkRequirement;
            int idWorkPlan = isNew ? int.MinValue : workPlan.IDWorkPlan;
            // -1 is sent for a deleted plan, and int.MinValue otherwise.
            int idStateWorkPlan = isDeleted ? -1 : int.MinValue;

            if (isNew && isDeleted) // nothing to save
                return;

            try
            {
                using (BusyBlock)
                {
                    var (returnIDDoc, returnIDWorkPlan, hasConflict) = await VELVITO.Library.Contact.WorkPlanUpdate.ExecuteAsync(idDoc, idWorkPlan,
                        workPlan.IDWorkType, workPlan.IDWorkSource, workPlan.WorkCode, workPlan.WorkName,
                        workPlan.Description, workPlan.DateTimeFrom, workPlan.DateTimeTill, idStateWorkPlan, string.Empty,
                        true);

                    // On a conflict the whole model is reloaded, which replaces every local edit,
                    // and the user is warned. The plan itself is not marked as saved.
                    if (hasConflict)
                    {
                        await LoadModelAsync();

                        await MessageSupport.AddMessageAsync(MessageType.Warning, BRATEREX.Library.Properties.Resources.WorkPlan_HasConflictWarning, null, MessageHandlerType.Default);
                        return;
                    }

                    if (isNew)
                    {
                        // A new plan takes the plan id and document id returned by the server.
                        workPlan.MarkAsSaved(returnIDWorkPlan, returnIDDoc);
                    }
                    else if (isDeleted)
                    {
                        // A deleted plan leaves the model only after the update call returns
                        // without a conflict.
                        Model.RemoveDeletedItem(workPlan);
                    }
                    else
                    {
                        // The returned plan id is written back before the plan is marked as saved.
                        workPlan.SetIDWorkPlan(returnIDWorkPlan);
                        workPlan.MarkAsSaved();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }

        }
        #endregion

        #region *** Method SaveStandaloneFlowWorkPlan ***

        /// <summary>
        /// Handles order-out-backed plans outside the current flow collection. Exactly one action
        /// runs, checked in this order: new, deleted, flag changed, other edits. Example: a plan
        /// with both a changed flag and a changed note only runs UpdateWorkPlanFlag.
        /// </summary>
        private async Task SaveStandaloneFlowWorkPlan(WorkPlan workPlan)
        {
            bool isNew = workPlan.IsNew;
            bool isDeleted = workPlan.IsDeleted;
            // HasWorkFlagChanged is read only for existing plans, so a new plan never counts as a
            // flag change.
            bool hasWorkFlagChanged = !isNew && workPlan.HasWorkFlagChanged;

            if (isNew && isDeleted) // nothing to save
                return;

            if (isNew)
            {
                await SaveStandaloneNewFlowWorkPlan(workPlan);
            }
            else if (isDeleted)
            {
                await DeleteFlowWorkPlan(workPlan);
            }
            else if (hasWorkFlagChanged)
            {
                await UpdateWorkPlanFlag(workPlan);
            }
            else
            {
                await SaveStandaloneOldFlowWorkPlan(workPlan);
            }

            await Task.CompletedTask;
        }
        #endregion

        #region *** Method SaveStandaloneNewFlowWorkPlan ***

        /// <summary>
        /// Creates an order out holding one flow work for a new plan. If the plan names a vehicle
        /// that already has an open order out in the user's branch, the user can open that order
        /// out instead, and nothing is created.
        /// </summary>
        private async Task SaveStandaloneNewFlowWorkPlan(WorkPlan workPlan)
        {
            string spz = workPlan.SPZ;
            string customerName = workPlan.CustomerName;
            int idDocContactVehicle = workPlan.IDContactVehicle;
            int idContactCustomer = workPlan.IDContactCustomer;
            bool hasVehicle = !(idDocContactVehicle == int.MinValue);
            bool isAnonymous = (idContactCustomer == int.MinValue);
            // Without a customer, the fixed contact id 4 is used, and the order out is later
            // allowed to have an anonymous customer.
            int idDocContactCustomer = isAnonymous ? 4 : idContactCustomer;

            if (hasVehicle)
            {
                var result = await OrderOutOpenedForVehicleExists.ExecuteAsync(idDocContactVehicle,
                    ApplicationContext.User.Identity.IDBranch);

                // The message is formatted only when an open order out exists. It shows the SPZ
                // and that order out's document number.
                string messageText = result.Exists
                    ? string.Format(BELSADEXDocProperties.Resources.OrderOutOpened_ForVehicle_Exists, spz, result.DocNumberText)
                    : string.Empty;

                if (result.Exists &&
                    (await MessageSupport.AddMessageAsync(MessageType.YesNo, messageText, null,
                        MessageHandlerType.Sync) == MessageResult.Yes))
                {
                    ParameterMap viewParameters;

                    // Opens the existing order out in the web browser view through a relative URL
                    // built from IDOrderOut. The new plan stays unsaved.
                    await ShowView(new ViewCriteria(VECTONDF.View.WebBrowser, viewParameters = new ParameterMap(1) { { VECTONDF.Parameter.Url, $"/sale/orderout/{result.IDOrderOut}" } }));
                    return;
                }
            }

            try
            {
                using (BusyBlock)
                {
                    // The new order out gets the user's branch and owner, the customer id resolved
                    // above and the vehicle id. The other arguments are passed as they stand.
                    OrderOut orderOut = await OrderOut.NewAsync(10003,
                        ApplicationContext.User.Identity.IDBranch, ApplicationContext.User.Identity.IDOwner,
                        10, idDocContactCustomer, int.MinValue, idDocContactVehicle);

                    if (!string.IsNullOrEmpty(workPlan.DocNote))
                        orderOut.DocNote = workPlan.DocNote;

                    if (isAnonymous)
                    {
                        orderOut.AllowAnonymousCustomer();
                        // For an anonymous customer the internal note joins the typed SPZ (only
                        // when no vehicle record exists) and the customer name, skipping blank
                        // parts. Example: no vehicle, SPZ "AB123" and an empty name give "AB123";
                        // with both filled the result is "AB123, " followed by the name.
                        orderOut.NoteInternal = String.Join(", ", new[] { (!hasVehicle ? spz : String.Empty), customerName }.Where(i => !string.IsNullOrWhiteSpace(i)));                                                                                                          
                    }

                    // Carries the KM-updated mark from vehicle creation over to the document.
                    if (workPlan.DocKMStateUpdated)
                        orderOut.SetKMUpdated(true);

                    // The flow work is added under the plan's current id and filled from the plan
                    // before the order out is saved, so a single save stores both.
                    UpdateFlowWork(await orderOut.FlowWorkCollection.AddAsync(workPlan.IDWorkPlan), workPlan);

                    // SaveAsync returns an object that replaces the local one, so the ids, numbers
                    // and flow works read below come from the saved state.
                    orderOut = (OrderOut)await orderOut.SaveAsync();

                    // The one flow work added above is taken with First.
                    FlowWork flowWork = orderOut.FlowWorkCollection.First();

                    // On a conflict the order out has already been saved. The reload shows the
                    // stored state, and the local plan is not marked as saved.
                    if (flowWork.HasConflict)
                    {
                        await LoadModelAsync();

                        await MessageSupport.AddMessageAsync(MessageType.Warning, BRATEREX.Library.Properties.Resources.WorkPlan_HasConflictWarning, null, MessageHandlerType.Default);
                        return;
                    }

                    // Without a vehicle record, the order out's internal note is copied back so
                    // the typed text stays visible on the plan.
                    if (!hasVehicle)
                        workPlan.DocNoteInternal = orderOut.NoteInternal;

                    workPlan.DocNumber = orderOut.DocNumber;
                    workPlan.IDUserCreateDoc = orderOut.IDUserCreate;
                    workPlan.DocUserCreateName = orderOut.CreateUserInfo.Name;
                    workPlan.DocCreateTime = orderOut.CreateTime;
                    // Stores every server id that later updates and deletes need: plan, work
                    // requirement, document and its state, flow and its state, row number, and the
                    // customer id actually used (4 for anonymous).
                    workPlan.MarkAsSaved(flowWork.IDWorkPlan, flowWork.IDWorkRequirement, orderOut.IDDoc, orderOut.IDState, flowWork.ID, flowWork.IDState, flowWork.RowNumber, idDocContactCustomer);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion

        #region *** Method SaveStandaloneOldFlowWorkPlan ***

        /// <summary>
        /// Updates an existing order-out-backed plan through the sale-library WorkPlanUpdate. It
        /// asks for a document note update only when the note changed.
        /// </summary>
        private async Task SaveStandaloneOldFlowWorkPlan(WorkPlan workPlan)
        {
            try
            {
                using (BusyBlock)
                {
                    // Captured once and used twice: as the update flag in the call, and after
                    // MarkAsSaved to decide whether the note is spread to other plans.
                    bool shouldUpdateDocNote = workPlan.HasDocNoteChanged;

                    var (returnIDWorkPlan, hasConflict, _) =
                        await WorkPlanUpdate.ExecuteAsync(workPlan.IDDoc, workPlan.IDFlow, workPlan.IDStateFlow,
                            workPlan.RowNumber, workPlan.IDWorkRequirement, workPlan.IDWorkPlan, workPlan.IDWorkType,
                            workPlan.IDWorkSource, workPlan.WorkCode, workPlan.WorkName, workPlan.Description,
                            workPlan.DateTimeFrom, workPlan.DateTimeTill, workPlan.DocNote, shouldUpdateDocNote);

                    if (hasConflict)
                    {
                        await LoadModelAsync();

                        await MessageSupport.AddMessageAsync(MessageType.Warning, BRATEREX.Library.Properties.Resources.WorkPlan_HasConflictWarning, null, MessageHandlerType.Default);
                        return;
                    }

                    workPlan.SetIDWorkPlan(returnIDWorkPlan);
                    workPlan.MarkAsSaved();

                    // Copies the new note to every loaded plan of the same document, so all of
                    // that document's rows show the same note.
                    if (shouldUpdateDocNote)
                    {
                        UpdateWorkPlanDocNote(workPlan.IDDoc, workPlan.DocNote);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion

        #region *** Method: public async Task UpdateFlowWorkAsync() ***

        /// <summary>
        /// Writes the flow-mode model back in order: document note, then flag, then flow works.
        /// Needs flow mode and a loaded Model, because _flowWorkCollection is used without a null
        /// check.
        /// </summary>
        public async Task UpdateFlowWorkAsync()
        {
            using (BusyBlock)
            {
                UpdateDocNote();
                UpdateFlowWorkFlag();
                await UpdateFlowWorkItems();
            }
        }        
        #endregion

        #region *** Method UpdateDocNote ***

        private void UpdateDocNote()
        {
            // Uses the first loaded plan of the collection's document. Its note goes to the parent
            // only when that parent is an OrderOut.
            int idDoc = _flowWorkCollection.IDDoc;
            OrderOut orderOut = _flowWorkCollection.TryGetParent(out OrderOut oo) ? oo : null;
            WorkPlan workPlan = Model.Cast<WorkPlan>().Where(i => i.IDDoc == idDoc).FirstOrDefault();

            if (orderOut != null && workPlan != null)
            {
                orderOut.DocNote = workPlan.DocNote;
            }
        }
        #endregion

        #region *** Method UpdateFlowWorkFlag ***

        private void UpdateFlowWorkFlag()
        {
            int idDoc = _flowWorkCollection.IDDoc;
            // The parent is taken as IObjectFlag, so any parent that carries a flag works, not
            // only an order out. The result of WorkFlagSupport.SetWorkFlag on the current flag and
            // the plan's WorkFlag replaces the flag.
            IObjectFlag objectFlag = _flowWorkCollection.TryGetParent(out IObjectFlag ofl) ? ofl : null;
            WorkPlan workPlan = Model.Cast<WorkPlan>().Where(i => i.IDDoc == idDoc).FirstOrDefault();

            if (objectFlag != null && workPlan != null)
            {
                objectFlag.Flag = WorkFlagSupport.SetWorkFlag(objectFlag.Flag, workPlan.WorkFlag);
            }
        }
        #endregion

        #region *** Method UpdateFlowWorkItems ***

        private async Task UpdateFlowWorkItems()
        {
            foreach (WorkPlan workPlan in Model)
            {
                int idWorkPlan = workPlan.IDWorkPlan;
                // Matches a flow work by plan id. A new plan without one gets a flow work added
                // under its id, while an existing plan without one is skipped.
                FlowWork flowWork = _flowWorkCollection.FirstOrDefault(i => i.IDWorkPlan == idWorkPlan) ?? (workPlan.IsNew ? await _flowWorkCollection.AddAsync(idWorkPlan) : null);

                // Read-only flow works are never overwritten from the model.
                if (flowWork != null && !flowWork.IsReadOnly)
                {
                    UpdateFlowWork(flowWork, workPlan);
                }
            }

            // Plans deleted in the model delete their matching flow works. Ids without a flow work
            // are ignored through the null-conditional call.
            int[] deletedIDWorkPlanList = Model.GetDeletedIDWorkPlanList();

            for (int i = 0; i < deletedIDWorkPlanList.Length; i++)
            {
                int idWorkPlan = deletedIDWorkPlanList[i];

                _flowWorkCollection.FirstOrDefault(item => item.IDWorkPlan == idWorkPlan)?.DeleteFlow();
            }

        }
        #endregion

        #region *** Method UpdateWorkPlanFlag ***

        /// <summary>
        /// A flag change uses a dedicated call that takes only the document id and the flag as an
        /// int, not the full update.
        /// </summary>
        private async Task UpdateWorkPlanFlag(WorkPlan workPlan)
        {
            try
            {
                using (BusyBlock)
                {
                    await WorkPlanFlagUpdate.ExecuteAsync(workPlan.IDDoc, (int)workPlan.WorkFlag);
                    workPlan.MarkAsSaved();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, this);
            }
        }
        #endregion

        #region *** Method UpdateWorkPlanItems ***

        /// <summary>
        /// Flow-mode merge after each load. Each flow work overrides its loaded plan, new flow
        /// works add plans to the model, and plans whose flow works were deleted leave it. docFlag
        /// falls back to 0 when the parent carries no flag.
        /// </summary>
        private void UpdateWorkPlanItems()
        {
            OrderOut orderOut = _flowWorkCollection.TryGetParent(out OrderOut oo) ? oo : null;
            IObjectFlag objectFlag = _flowWorkCollection.TryGetParent(out IObjectFlag ofl) ? ofl : null;
            int docFlag = objectFlag?.Flag ?? 0;

            foreach (FlowWork flowWork in _flowWorkCollection)
            {
                int idWorkPlan = flowWork.IDWorkPlan;
                // A new flow work adds a model entry under its id. An existing flow work only
                // updates a matching loaded plan and is skipped when none matches.
                WorkPlan workPlan = flowWork.IsNew ? (WorkPlan)Model.Add(idWorkPlan) : Model.FirstOrDefault(i => i.IDWorkPlan == idWorkPlan);

                if (workPlan != null)
                {
                    UpdateWorkPlan(workPlan, flowWork, orderOut, docFlag);
                }
            }

            {
                // The surrounding braces only scope these locals.
                int[] deletedIDWorkPlanList = _flowWorkCollection.GetDeletedIDWorkPlanList();

                for (int i = 0; i < deletedIDWorkPlanList.Length; i++)
                {
                    int idWorkPlan = deletedIDWorkPlanList[i];
                    var workPlan = Model.FirstOrDefault(item => item.IDWorkPlan == idWorkPlan);

                    if (workPlan != null)
                        Model.Remove(workPlan);
                }
            }
        }
        #endregion

        #region *** Method UpdateAddingWorkPlanItems ***

        /// <summary>
        /// Counterpart of UpdateWorkPlanItems for a growing range. Fetched plans get flow work data
        /// copied in, and plans deleted in the flow collection are dropped. New flow works are not
        /// added here, and standalone mode returns the array unchanged.
        /// </summary>
        private WorkPlan[] UpdateAddingWorkPlanItems(WorkPlan[] workPlanItems)
        {
            if (_flowWorkCollection == null)
                return workPlanItems;

            foreach (WorkPlan workPlan in workPlanItems)
            {
                UpdateAddingWorkPlanItem(workPlan);
            }

            // Filters against the collection's deleted flow works, so a plan deleted in flow mode
            // does not reappear when the range grows.
            return workPlanItems.Where(i => !_flowWorkCollection.ContainsDeleted(i.IDWorkPlan)).ToArray();
        }
        #endregion

        #region *** Method UpdateAddingWorkPlanItem ***

        /// <summary>
        /// Looks up the parent and the flag only when a matching flow work exists, and then applies
        /// the same overlay as the full merge.
        /// </summary>
        private void UpdateAddingWorkPlanItem(WorkPlan workPlan)
        {
            int idWorkPlan = workPlan.IDWorkPlan;
            var flowWork = _flowWorkCollection.FirstOrDefault(i => i.IDWorkPlan == idWorkPlan);

            if (flowWork != null)
            {
                OrderOut orderOut = _flowWorkCollection.TryGetParent(out OrderOut oo) ? oo : null;
                IObjectFlag objectFlag = _flowWorkCollection.TryGetParent(out IObjectFlag ofl) ? ofl : null;
                int docFlag = objectFlag?.Flag ?? 0;

                UpdateWorkPlan(workPlan, flowWork, orderOut, docFlag);
            }
        }

        #endregion

        #region *** Method UpdateFlowWork ***

        /// <summary>
        /// Copies the seven editable work fields from the plan to the flow work, the reverse of the
        /// first field copies in UpdateWorkPlan.
        /// </summary>
        private void UpdateFlowWork(FlowWork obj, WorkPlan workPlan)
        {
            obj.IDWorkType = workPlan.IDWorkType;
            obj.IDWorkSource = workPlan.IDWorkSource;
            obj.WorkCode = workPlan.WorkCode;
            obj.WorkName = workPlan.WorkName;
            obj.Description = workPlan.Description;
            obj.DateTimeFrom = workPlan.DateTimeFrom;
            obj.DateTimeTill = workPlan.DateTimeTill;
        }
        #endregion

        #region *** Method UpdateWorkPlan ***

        /// <summary>
        /// Overlays flow work and parent order out data onto a plan. When no OrderOut parent
        /// exists, the document fields become int.MinValue, DateTime.MinValue, an empty string or
        /// null.
        /// </summary>
        private void UpdateWorkPlan(WorkPlan obj, FlowWork flowWork, OrderOut orderOut, int docFlag)
        {
            // IsReadOnly is cleared before the field copies and set from the flow work only after
            // all of them.
            obj.IsReadOnly = false;
            obj.IDWorkType = flowWork.IDWorkType;
            obj.IDWorkSource = flowWork.IDWorkSource;
            obj.WorkCode = flowWork.WorkCode;
            obj.WorkName = flowWork.WorkName;
            obj.Description = flowWork.Description;
            obj.DateTimeFrom = flowWork.DateTimeFrom;
            obj.DateTimeTill = flowWork.DateTimeTill;
            obj.IDDoc = flowWork.IDDoc;
            obj.IDStateDoc = orderOut?.IDState ?? int.MinValue;
            obj.DocNumber = orderOut?.DocNumber;
            obj.DocFlag = docFlag;
            obj.DocNote = orderOut?.DocNote;
            obj.IDUserCreateDoc = orderOut?.IDUserCreate ?? int.MinValue;
            obj.DocUserCreateName = orderOut?.CreateUserInfo?.Name ?? string.Empty;
            obj.DocCreateTime = orderOut?.CreateTime ?? DateTime.MinValue;
            obj.IDFlow = flowWork.ID;
            obj.IDStateFlow = flowWork.IDState;
            obj.RowNumber = flowWork.RowNumber;
            obj.SPZ = orderOut?.Vehicle?.SPZ;
            obj.CustomerName = orderOut?.Customer?.Name;
            obj.VehicleBrandName = orderOut?.Vehicle?.BrandName;
            obj.VehicleDriverName = orderOut?.Vehicle?.DriverName;
            obj.VehicleDriverPhone = orderOut?.Vehicle?.DriverPhone;
            obj.StoreLocationSummary = orderOut?.StoreFlowStoreLocationSummary;
            // Marks the plan as coming from the current flow collection.
            obj.IsCurrentFlowWorkPlan = true;
            obj.IsReadOnly = flowWork.IsReadOnly;
        }
        #endregion

        #region *** Method UpdateWorkPlanDocNote ***

        /// <summary>
        /// Sets the note on every loaded plan with the given document id, not only on the plan
        /// being saved.
        /// </summary>
        private void UpdateWorkPlanDocNote(int idDoc, string docNote)
        {
            var items = Model.Cast<WorkPlan>().Where(i => i.IDDoc == idDoc);

            foreach (WorkPlan i in items)
            {
                i.DocNote = docNote;
            }
        }
        #endregion
    }

    #endregion
}
