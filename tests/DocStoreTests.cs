/*
 * Drives the document, sale and wheel store view models and their business objects on a fresh
 * TestHost. Helpers create orders through OrderOut and plan works with SQL; tests then search or
 * load and check rows, the views and messages the host recorded, and events logged in the order
 * they fired. Order 50000 is present on a fresh host, so most cases compare it with the orders the
 * helpers add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Components;
using VELVITO.Library.BELSADEX.Doc;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.BELSADEX.Store;
using VELVITO.Library.Doc;
using VELVITO.Library.Store;
using VELVITO.ViewModels.BELSADEX.Doc;
using VELVITO.ViewModels.BELSADEX.Properties;
using VELVITO.ViewModels.BELSADEX.Sale;
using VELVITO.ViewModels.BELSADEX.Store;
using Xunit;

namespace BELSADEX.Tests
{
    public sealed class DocStoreTests
    {
        /// <summary>
        /// Saves through OrderOut a new order of the owner for customer Jana, dated now, with the amount of tyre changes (150 CZK).
        /// </summary>
        private static async Task<OrderOut> NewOrderAsync(int idOwner = 1, decimal amount = 1)
        {
            OrderOut orderOut = await OrderOut.NewAsync(10003, 2, idOwner, 10);
            await orderOut.SetDocContactRoleCustomerAsync(11, 1003, "Jana Svobodova");
            // Callers get the object returned by AddOrderOutFlowAsync, not orderOut itself; the
            // sum scales with amount, so amount 2 gives the 300 the sale board expects against 150
            // for amount 1.
            return await orderOut.AddOrderOutFlowAsync([AddOrderOutFlowData.Get(30011, int.MinValue, OrderOutFlowItemAction.Supply, amount, OrderOutFlowAmountAction.Add, string.Empty)]);
        }

        /// <summary>
        /// Saves an order of vehicle 20 (owner Novak) that swaps its four summer alloy tyres into the
        /// store (the emptiest location, 2: A-02) and the four stored winter tyres onto the vehicle.
        /// </summary>
        private static async Task StoreTyresAsync()
        {
            OrderOut orderOut = await OrderOut.NewAsync(10003, 2, 1, 10);
            await orderOut.SetDocContactRoleCustomerAsync(10, 1001, "Novak Transport s.r.o.");
            await orderOut.SetDocContactRoleVehicleAsync(20, 1200, "1AB2345", false, false);
            await orderOut.SwapOrderOutFlowStoreExternalCollectionAsync();
            await orderOut.SaveAsync();
        }

        /// <summary>
        /// Gives the demo order 50000 (Novak, 1AB2345, SO202600001, 2026-11-20) the only planned works, the first on 2026-11-21.
        /// </summary>
        private static Task PlanAsync(TestHost host)
        {
            // Both tables are emptied first so order 50000 has only these two slots; they go in
            // latest first, and the tests expect the earlier slot's day as WorkPlanDate whatever
            // the row order.
            return host.ExecuteAsync("DELETE FROM WorkPlan; DELETE FROM WorkRequirement; INSERT INTO WorkRequirement (IDWorkRequirement, IDDoc, RowNumber) VALUES (1, 50000, 1);"
                + " INSERT INTO WorkPlan (IDWorkRequirement, DateTimeFrom, DateTimeTill) VALUES (1, '2026-11-22 08:00:00', '2026-11-22 09:00:00'), (1, '2026-11-21 10:00:00', '2026-11-21 11:00:00')");
        }

        /// <summary>
        /// Returns a completed task so it can be the body of the task-returning event handlers.
        /// </summary>
        private static Task Log(List<string> log, string text)
        {
            log.Add(text);
            return Task.CompletedTask;
        }

        /// <summary>
        /// RemoveEmptyEntries turns "" into an empty array, which the cases treat as no filter,
        /// while "0" gives [0].
        /// </summary>
        private static int[] Ints(string list) => list.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();

        /// <summary>
        /// Search is disabled while the text is empty; lower-case "1ab" is then expected to find
        /// the one stored set of plate 1AB2345, four summer alloy tyres at location 2.
        /// </summary>
        [Fact]
        public async Task W1WheelStoreBrowserListsTheStoredSets()
        {
            using TestHost host = new TestHost();
            await StoreTyresAsync();
            var vm = await host.OpenAsync<VehicleWheelStoreBrowserViewModel>();
            Assert.False(vm.SearchCommand.CanExecute());

            vm.Model.SearchedText = "1ab";
            await vm.SearchCommand.ExecuteAsync();

            VehicleWheelStore set = Assert.Single(vm.Model.VehicleWheelStoreCollection);
            Assert.Equal((20, "1AB2345", 2, "AL", 1, "205/55 R16 94V", 4), (set.IDVehicle, set.SPZ, set.IDContactLocation, set.ItemDiscTypeCode, set.IDSeason, set.PneuDimension, set.Count));
        }

        /// <summary>
        /// The set belongs to owner 1 and branch 2 and is found by its owner's name or plate;
        /// "jana" has no set, and branch 3 or owner 2 see nothing.
        /// </summary>
        [Theory]
        [InlineData("novak", 1, 2, 1)]
        [InlineData("jana", 1, 2, 0)]
        [InlineData("1AB", 1, 3, 0)]
        [InlineData("1AB", 2, 2, 0)]
        public async Task W1SetsAreThoseOfTheOwnerBranchAndText(string text, int idOwner, int idBranch, int count)
        {
            using TestHost host = new TestHost();
            await StoreTyresAsync();
            VehicleWheelStoreBrowser browser = VehicleWheelStoreBrowser.Get(idOwner, idBranch);
            browser.SearchedText = text;
            await browser.SearchAsync();
            Assert.Equal(count, browser.VehicleWheelStoreCollection.Count);
        }

        [Fact]
        public async Task W2StoredSetsNameTheirCodesAndOpenTheVehicle()
        {
            using TestHost host = new TestHost();
            await StoreTyresAsync();
            var vm = await host.OpenAsync<VehicleWheelStoreViewModel>(new ParameterMap { { "Model", await VehicleWheelStoreCollection.GetAsync(1, 2, "1AB") } });
            VehicleWheelStore set = vm.Model.Single();
            // Location 2 resolves to A-02, code AL to Alloy and season 1 to Summer through the
            // view model's dials.
            Assert.Equal(("A-02", "Alloy", "Summer"), (vm.GetContactLocationCode(set.IDContactLocation), vm.GetDiscTypeName(set.ItemDiscTypeCode), vm.GetSeasonName(set.IDSeason)));

            await vm.OpenPartnerVehicleEditCommand.ExecuteAsync(set);

            Assert.Equal(("PartnerVehicleEdit", 20), (host.ShownViews.Single().Code, (int)host.ShownViews.Single().Parameters["IDContact"]));
        }

        /// <summary>
        /// The XML lists Jana's new order before 50000 and the model keeps that order; the new
        /// order has no plan, so its WorkPlanDate is DateTime.MinValue.
        /// </summary>
        [Fact]
        public async Task A1DocPickerListsTheDocuments()
        {
            using TestHost host = new TestHost();
            await PlanAsync(host);
            OrderOut jana = await NewOrderAsync();
            var vm = await host.OpenAsync<DocInfoViewModel>(new ParameterMap { { "DocIDs", $"<Docs><Doc IDDoc=\"{jana.IDDoc}\"/><Doc IDDoc=\"50000\"/></Docs>" } });

            Assert.Equal([jana.IDDoc, 50000], vm.Model.Select(i => i.IDDoc));
            DocInfo doc = vm.Model[1];
            Assert.Equal((10003, "SO202600001", new DateTime(2026, 11, 20, 9, 0, 0), "Open", "Novak Transport s.r.o.", new DateTime(2026, 11, 21)),
                (doc.IDObjectType, doc.DocNumber, doc.DocDate, vm.GetStateName(doc.IDState), doc.CustomerName, doc.WorkPlanDate));
            Assert.Equal(("/sale/orderout/50000", DateTime.MinValue), (vm.GetUrl(doc), vm.Model[0].WorkPlanDate));
            // An empty ID list is expected to clear the model.
            await vm.LoadModelAsync(string.Empty);
            Assert.Empty(vm.Model);
        }

        /// <summary>
        /// The expected text joins with semicolons the shown views as code plus Url, then messages,
        /// then the event log. Outside filtering mode several hits first open the DocInfo picker,
        /// whose fake returns 50000, and then its page; in filtering mode only events fire,
        /// ResultsFound reporting the number of Doc elements.
        /// </summary>
        [Theory]
        [InlineData("SO202600001", false, "WebBrowser /sale/orderout/50000;Found 50000 2026-11-21")]
        [InlineData("SO", false, "DocInfo;WebBrowser /sale/orderout/50000;Found 50000 2026-11-21")]
        [InlineData("zzz", false, "No document was found.")]
        [InlineData("SO202600001", true, "Found 50000 2026-11-21")]
        [InlineData("SO", true, "Results 2")]
        [InlineData("zzz", true, "Results 0")]
        public async Task A2QuickSearchLeadsToOneDocument(string text, bool isInFilteringMode, string expected)
        {
            using TestHost host = new TestHost();
            await PlanAsync(host);
            await NewOrderAsync();
            host.Views["DocInfo"] = async c => (await host.OpenAsync<DocInfoViewModel>(c.Parameters)).Model.Single(i => i.IDDoc == 50000);
            var vm = await host.OpenAsync<DocQuickSearchViewModel>(new ParameterMap { { "SearchedText", text }, { "IsInFilteringMode", isInFilteringMode } });
            List<string> log = new List<string>();
            vm.ResultFound += (s, e) => Log(log, $"Found {vm.Model.IDDoc} {vm.Model.WorkPlanDate:yyyy-MM-dd}");
            vm.ResultsFound += (s, e) => Log(log, $"Results {XDocument.Parse(vm.DocIDs).Descendants("Doc").Count()}");

            await vm.SearchCommand.ExecuteAsync();

            // Trim removes the trailing space of a view without a Url, such as DocInfo.
            Assert.Equal(expected, string.Join(";", host.ShownViews.Select(i => (i.Code + " " + (i.Parameters.TryGetValue("Url", out object url) ? url : null)).Trim()).Concat(host.Messages).Concat(log)));
        }

        /// <summary>
        /// Searches run for owner 1 and branch int.MinValue over order 50000 of Novak, Jana's order
        /// closed first and a Jana order of owner 2, which no case lists; state 0 keeps the open
        /// order only, type 10003 both of owner 1, and a work plan only 50000.
        /// </summary>
        [Theory]
        [InlineData("jana", "", "", false, "Jana Svobodova")]
        [InlineData("1ab2", "", "", false, "Novak Transport s.r.o.")]
        [InlineData("SO", "0", "", false, "Novak Transport s.r.o.")]
        [InlineData("SO", "", "10003", false, "Jana Svobodova,Novak Transport s.r.o.")]
        [InlineData("SO", "", "10004", false, "")]
        [InlineData("SO", "", "", true, "Novak Transport s.r.o.")]
        public async Task A2SearchKeepsToOwnerStatesTypesTextAndWorkPlan(string text, string states, string types, bool hasWorkPlan, string expected)
        {
            using TestHost host = new TestHost();
            await PlanAsync(host);
            await (await NewOrderAsync()).CloseAsync();
            await NewOrderAsync(idOwner: 2);

            string docs = await DocQuickSearch.ExecuteAsync(text, 1, int.MinValue, Ints(states), Ints(types), hasWorkPlan);

            // Names are sorted before joining, so the expected lists are alphabetical.
            Assert.Equal(expected, string.Join(",", (await DocInfoCollection.GetAsync(docs)).Select(i => i.CustomerName).Order()));
        }

        /// <summary>
        /// The browser searches on opening within its filter: state 0 lists only 50000, and state
        /// 10 finds Jana's closed order instead.
        /// </summary>
        [Fact]
        public async Task A3DocBrowserSearchesOnStartUpWithinItsFilter()
        {
            using TestHost host = new TestHost();
            await (await NewOrderAsync()).CloseAsync();
            var vm = await host.OpenAsync<DocExtBrowserViewModel>(new ParameterMap
            {
                { "DocTypeCode", "ORDEROUT" }, { "IDDocObjectTypeTable", new List<int> { 10003 } }, { "IDStateTable", new List<int> { 0 } }, { "SearchOnStartUp", true }
            });
            Assert.Equal([50000], vm.Model.DocInfoCollection.Select(i => i.IDDoc));

            vm.Model.Filter.IDStateTable = [10];
            await vm.SearchCommand.ExecuteAsync();
            Assert.Equal(["Jana Svobodova"], vm.Model.DocInfoCollection.Select(i => i.CustomerName));
        }

        /// <summary>
        /// A missing bound is passed as DateTime.MinValue. A range of one day equal to order
        /// 50000's date finds it although the order carries a time of day, and a start after the
        /// end makes CanSearch false and leaves the list empty.
        /// </summary>
        [Theory]
        [InlineData("ORDEROUT", "2026-11-20", "2026-11-20", true, 1)]
        [InlineData("ORDEROUT", "2026-11-21", null, true, 0)]
        [InlineData("ORDEROUT", null, "2026-11-19", true, 0)]
        [InlineData("ORDEROUT", "2026-11-21", "2026-11-20", false, 0)]
        [InlineData("PERSON", null, null, true, 0)]
        public async Task A3BrowserKeepsToTypeAndDateRangeBounds(string docTypeCode, string from, string to, bool canSearch, int count)
        {
            using TestHost host = new TestHost();
            DocExtBrowser browser = DocExtBrowser.Get(docTypeCode);
            browser.Filter.DocDateFrom = from == null ? DateTime.MinValue : DateTime.Parse(from);
            browser.Filter.DocDateTo = to == null ? DateTime.MinValue : DateTime.Parse(to);

            await browser.SearchAsync();

            Assert.Equal((canSearch, count), (browser.CanSearch(), browser.DocInfoCollection.Count));
        }

        [Fact]
        public async Task S1SaleBoardLoadsItsSectionsFromTheOrders()
        {
            using TestHost host = new TestHost();
            // Moving all existing orders to owner 9 is expected to leave the board only the three
            // orders created next: amount 2 (300), amount 1 (150) and one closed.
            await host.ExecuteAsync("UPDATE OrderOut SET IDOwner = 9");
            OrderOut waiting = await NewOrderAsync(amount: 2);
            OrderOut working = await NewOrderAsync();
            await (await NewOrderAsync()).CloseAsync();
            // The order is the parameter source for @IDDoc; only these two get a shop and a B2C
            // state, and the second also flag 2, named In progress.
            await host.ExecuteAsync("UPDATE OrderOut SET IDContactWebShopSetting = 1 WHERE IDDoc = @IDDoc; UPDATE OrderOutFlow SET B2CFlowStateCode = 'Ordered' WHERE IDDoc = @IDDoc", waiting);
            await host.ExecuteAsync("UPDATE OrderOut SET Flag = 2, IDContactWebShopSetting = 2 WHERE IDDoc = @IDDoc; UPDATE OrderOutFlow SET B2CFlowStateCode = 'Shipped' WHERE IDDoc = @IDDoc", working);

            var vm = await host.OpenAsync<SaleBoardViewModel>();
            SaleBoard board = vm.Model;
            // Sections load separately, so each LoadTask is awaited before reading rows.
            await Task.WhenAll(board.MechanicOrdersTotals.LoadTask, board.OrderOutOutput.LoadTask, board.SaleStatistics.LoadTask,
                board.WebShopOrderOutFlowOpenedTotals.LoadTask, board.WebShopListOrderOutFlowOpened.LoadTask);

            Assert.Equal(["No flag 1 300", "In progress 1 150"], board.MechanicOrdersTotals.Rows.Select(i => $"{vm.GetWorkFlagName(i.IDWorkFlag)} {i.Count} {i.Sum}"));
            Assert.Equal(["Service order 1 150"], board.OrderOutOutput.Rows.Select(i => $"{vm.GetObjectTypeName(i.IDObjectType)} {i.Count} {i.Sum}"));
            Assert.Equal(["Kč 1 150"], board.SaleStatistics.Rows.Select(i => $"{vm.GetCurrencySymbol(i.IDCurrency)} {i.Count} {i.Sum}"));
            // Only the shop 1 order reaches the totals, while the list holds both orders.
            Assert.Equal(["Ordered 1 300"], board.WebShopOrderOutFlowOpenedTotals.Rows.Select(i => $"{vm.GetB2COrderStateName(i.B2CFlowStateCode)} {i.Count} {i.Sum}"));
            Assert.Equal(["Ordered", "Shipped"], board.WebShopListOrderOutFlowOpened.Rows.Select(i => i.B2CFlowStateCode));

            // After the range moves into the future the test awaits LoadTask again and expects no
            // rows.
            board.SetSaleStatisticsDateRange(DateTimeSupport.CESTToday.AddDays(1), DateTimeSupport.CESTToday.AddDays(9));
            await board.SaleStatistics.LoadTask;
            Assert.Empty(board.SaleStatistics.Rows);
        }

        [Fact]
        public async Task S1AShopMissingFromTheDialIsLeftOut()
        {
            using TestHost host = new TestHost();
            // null is passed because the statement has no parameters.
            await host.ExecuteAsync("UPDATE OrderOut SET IDContactWebShopSetting = 1 WHERE IDDoc = 50000", null);
            await host.ExecuteAsync("UPDATE OrderOut SET IDContactWebShopSetting = 2 WHERE IDDoc = @IDDoc; DELETE FROM ContactWebShopSetting WHERE Code = 'tyreto.cz'", await NewOrderAsync());

            SaleBoard board = (await host.OpenAsync<SaleBoardViewModel>()).Model;
            await Task.WhenAll(board.WebShopOrderOutFlowOpenedTotals.LoadTask, board.WebShopListOrderOutFlowOpened.LoadTask);

            // With one shop setting deleted, no shop is chosen for the totals, which stay empty,
            // and the list selects only shop 2 with one row of count 1.
            Assert.Equal((int.MinValue, "2"), (board.IDWebShopOrderOutFlowOpenedTotals, string.Join(",", board.IDWebShopListOrderOutFlowOpened)));
            Assert.Empty(board.WebShopOrderOutFlowOpenedTotals.Rows);
            Assert.Equal([1], board.WebShopListOrderOutFlowOpened.Rows.Select(i => i.Count));
        }
    }
}
