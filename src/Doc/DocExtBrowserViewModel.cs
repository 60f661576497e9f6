/*
 * Loads a document browser for one document type, narrows its filter by optional navigation
 * parameters, and can run a search before showing it. LoadModelCore reads the parameters, builds
 * the browser with DocExtBrowser.Get, applies the filter values and assigns Model last. Until
 * Model is set, SearchCommand stays disabled. The three codes returned by GetRequiredDialCodes are
 * the same codes the dial properties look up.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VELVITO.Library.Contact;
using VELVITO.Library.Doc;

namespace VELVITO.ViewModels.BELSADEX.Doc
{
    public sealed class DocExtBrowserViewModel : ViewModelBase<DocExtBrowser>
    {
        public ContactWebShopSettingDial ContactWebShopSettingDial => (ContactWebShopSettingDial)DialContainer.GetDial("ContactWebShopSettingDialX");

        public Dial OrderOutWorkFlagFullDial => (Dial)DialContainer.GetDial("OrderOutWorkFlagFullDialX");

        public Dial StateDial => (Dial)DialContainer.GetDial("StateX");

        public AsyncCommand SearchCommand { get; private set; }

        public DocExtBrowserViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
            // Both delegates act on Model, so the command only works against the browser once
            // LoadModelCore has assigned it.
            SearchCommand = new AsyncCommand(Search, CanSearch, Properties.Resources.SearchCommand, CommandManager);
        }

        protected override string[] GetRequiredDialCodes()
        {
            return ["ContactWebShopSettingDialX", "OrderOutWorkFlagFullDialX", "StateX"];
        }

        protected override async Task LoadModelCore()
        {
            string docTypeCode = Parameters.GetValue<string, object, string>("DocTypeCode", string.Empty);
            List<int> idDocObjectTypeTable = Parameters.GetValue<string, object, List<int>>("IDDocObjectTypeTable", []);
            List<int> idStateTable = Parameters.GetValue<string, object, List<int>>("IDStateTable", []);

            // DateTime.MinValue means "not supplied", so only a real date overwrites the browser's
            // own filter value. Empty ID lists likewise leave the existing filter lists untouched.
            DateTime docDateFrom = Parameters.GetValue<string, object, DateTime>("DocDateFrom", DateTime.MinValue);
            DateTime docDateTo = Parameters.GetValue<string, object, DateTime>("DocDateTo", DateTime.MinValue);

            bool searchOnStartUp = Parameters.GetValue<string, object, bool>("SearchOnStartUp", false);

            DocExtBrowser obj = DocExtBrowser.Get(docTypeCode);

            if (idDocObjectTypeTable.Count > 0)
            {
                obj.Filter.IDDocObjectTypeTable = idDocObjectTypeTable;
            }

            if (idStateTable.Count > 0)
            {
                obj.Filter.IDStateTable = idStateTable;
            }

            if (docDateFrom != DateTime.MinValue)
            {
                obj.Filter.DocDateFrom = docDateFrom;
            }

            if (docDateTo != DateTime.MinValue)
            {
                obj.Filter.DocDateTo = docDateTo;
            }

            // The search runs on the local obj before Model is assigned, so any results are
            // already in place when the model is published.
            if (searchOnStartUp && obj.CanSearch())
            {
                await obj.SearchAsync();
            }

            Model = obj;

            await base.LoadModelCore();
        }

        private bool CanSearch()
        {
            // Returns false while Model is null, for example before loading has finished.
            return Model?.CanSearch() ?? false;
        }

        private Task Search()
        {
            return Model.SearchAsync();
        }
    }
}
