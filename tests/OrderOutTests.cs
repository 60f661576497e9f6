/*
 * Tests OrderOutViewModel, the service order, through TestHost. Each test opens the seeded order
 * 50000 or a new one with OpenAsync, queues answers to message boxes with Answer, and swaps dialog
 * views for delegates whose return value becomes the dialog result. The asserts then read the view
 * model or query the database to check what was stored. The D1 to D10 tests walk through the
 * order: numbering and saving, customer, vehicle, lines, stored tyres, brand search, supplier
 * goods, closing, deletion and lookups. The theories vary single rules such as tyre counts,
 * seasons, close questions, sortiment choice and customer changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Client.Components;
using AvalancheX.Components;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.ViewModels.BELSADEX.Contact;
using VELVITO.ViewModels.BELSADEX.Models;
using VELVITO.ViewModels.BELSADEX.Properties;
using VELVITO.ViewModels.BELSADEX.Sale;
using Xunit;

namespace BELSADEX.Tests
{
    public sealed class OrderOutTests
    {
        /// <summary>
        /// Static readonly, so it is read once when the class is first used and then serves as the
        /// expected date in every test.
        /// </summary>
        private static readonly DateTime Today = DateTimeSupport.CESTToday;

        /// <summary>
        /// Opens the demo order 50000 (customer 10, vehicle 20 with 8 tyres in the wheel store), or a new one.
        /// </summary>
        private static Task<OrderOutViewModel> OpenAsync(TestHost host, int idDoc = 50000)
        {
            // int.MinValue passes no parameters at all, which opens a new, unsaved order.
            return host.OpenAsync<OrderOutViewModel>(idDoc == int.MinValue ? null : new ParameterMap { { "IDDoc", idDoc } });
        }

        private static void Answer(TestHost host, params MessageResult[] answers)
        {
            // Answers are queued in the given order, so each test must list them in the order its
            // questions are asked.
            Array.ForEach(answers, host.Answers.Enqueue);
        }

        private static void View(TestHost host, string code, Func<ParameterMap, object> result)
        {
            // Wraps a synchronous result in a completed task; the delegate receives the parameters
            // the view model passed to that view.
            host.Views[code] = c => Task.FromResult(result(c.Parameters));
        }

        [Fact]
        public async Task D1NewOrderIsNumberedDatedAndSavedWithAllItsParts()
        {
            using TestHost host = new TestHost();
            // The assignment expression both renames the passed line and returns the new name as
            // the dialog result.
            View(host, "OrderOutFlowItemDescrAlt", p => ((OrderOutFlow)p["OrderOutFlow"]).ItemNameAlt = "Puncture repair");
            // The work source dialog result is a tuple of a flag, a note and the chosen work
            // source IDs.
            View(host, "OrderOutFlowWorkSource", p => (true, "urgent", new[] { 2, 3 }));
            View(host, "OrderOutFlowStoreExternalEdit", p => 1);
            // The first order is opened before the second but saved after it, to show that numbers
            // follow the order of saving.
            var other = await OpenAsync(host, int.MinValue);
            var vm = await OpenAsync(host, int.MinValue);
            // A new order gets its document type, branch, owner, creating user, state 0 and
            // today's VAT date before anything is entered.
            Assert.Equal((true, 10003, 2, 1, 1, 0, Today), (vm.Model.IsNew, vm.Model.IDDocType, vm.Model.IDBranch, vm.Model.IDOwner, vm.Model.IDUserCreate, vm.Model.IDState, vm.Model.VATDate));
            // The counter is formatted with D5 after "SO" and the year, so 1 becomes 00001; the
            // expected counter is one higher when the year is 2026.
            Assert.Equal($"SO{Today.Year}{(Today.Year == 2026 ? 2 : 1):D5}", vm.Model.DocNumber);

            // Setting the vehicle with an owner also sets the customer to 10, which the reload
            // checks.
            await vm.SetOrderOutDocContactRoleVehicleCommand.ExecuteAsync(new DocContactRoleVehicleData { IDContact = 20, SPZ = "1AB2345", IDContactOwner = 10, IDContactTypeOwner = 1001, OwnerName = "Novak" });
            await vm.AddGeneralServiceOrderOutFlowCommand.ExecuteAsync();
            await vm.SetOrderOutFlowWorkSourceCommand.ExecuteAsync(vm.CurrentOrderOutFlow);
            // Setting vehicle 20 brought its 8 stored tyres into the order, and the editor result
            // of 1 adds one more, giving the 9 asserted after the reload.
            await vm.AddOrderOutFlowStoreExternalCommand.ExecuteAsync(10);
            await vm.SaveModelAsync();

            // Reopening by the saved IDDoc checks the database rather than the objects in memory.
            var reloaded = (await OpenAsync(host, vm.IDDoc)).Model;
            OrderOutFlow flow = reloaded.FlowCollection.Single();
            Assert.Equal((10, 1001, 20, 1, Today), (reloaded.IDCustomer, reloaded.DocContactRoleCustomer.IDContactObjectType, reloaded.DocContactRoleVehicle.IDContact, reloaded.IDTaxRule, reloaded.VATDate));
            Assert.Equal(("OSTSL", "Puncture repair", 1m, "urgent"), (flow.ItemCode, flow.ItemNameAlt, flow.Amount, flow.WorkSourceNote));
            Assert.Equal([2, 3], reloaded.FlowWorkSourceCollection.Select(i => i.IDWorkSource));
            Assert.Equal(9, reloaded.OrderOutFlowStoreExternalCollection.Count);

            // An order started earlier but saved later takes the next number.
            await other.SetOrderOutDocContactRoleVehicleCommand.ExecuteAsync(new DocContactRoleVehicleData { IDContact = 20, SPZ = "1AB2345", IDContactOwner = 10, IDContactTypeOwner = 1001, OwnerName = "Novak" });
            await other.SaveModelAsync();
            Assert.Equal($"SO{Today.Year}{(Today.Year == 2026 ? 3 : 2):D5}", other.Model.DocNumber);
        }

        [Fact]
        public async Task D2CustomerIsCreatedSetAndOpenedForEdit()
        {
            using TestHost host = new TestHost();
            // The edit dialog is a real view model that is renamed and saved; its Model is
            // returned as the created customer.
            host.Views["PartnerCompanyEdit"] = async c =>
            {
                var edit = await host.OpenAsync<PartnerCompanyEditViewModel>(c.Parameters);
                edit.Model.Name = "Garage Dvorak s.r.o.";
                await edit.SaveModelAsync();
                return edit.Model;
            };
            var vm = await OpenAsync(host, int.MinValue);

            await vm.CreatePartnerCustomerCommand.ExecuteAsync();

            // Creating the customer also saves the order, so IsNew is false afterwards.
            Assert.Equal(("Garage Dvorak s.r.o.", 1001, false), (vm.Model.DocContactRoleCustomer.ContactName, vm.Model.DocContactRoleCustomer.IDContactObjectType, vm.Model.IsNew));
            // The view model's Model is the parameter object, so @IDCustomer is bound from its
            // IDCustomer property.
            Assert.Equal([3010], await host.QueryAsync<int>("SELECT IDObjectType FROM Partner WHERE IDContact = @IDCustomer", vm.Model));
            await vm.OpenPartnerCustomerEditCommand.ExecuteAsync();
            Assert.Equal(vm.Model.IDCustomer, host.ShownViews.Last().Parameters["IDContact"]);

            // Switching to contact 4 of type 1003 leaves the order not dirty and disables opening
            // the customer editor.
            await vm.SetOrderOutDocContactRoleCustomerCommand.ExecuteAsync(new DocContactRoleCustomerData { IDContact = 4, IDContactType = 1003, Name = "Anonymous" });
            Assert.Equal((4, false), (vm.Model.IDCustomer, vm.Model.IsDirty));
            Assert.False(vm.OpenPartnerCustomerEditCommand.CanExecute());
        }

        [Fact]
        public async Task D3VehicleIsPickedCreatedAndOpened()
        {
            using TestHost host = new TestHost();
            // The info page delegate picks the first vehicle the page lists for the customer.
            host.Views["PartnerVehicleInfoPage"] = async c => (await host.OpenAsync<PartnerVehicleInfoViewModel>(c.Parameters)).Model.First();
            host.Views["PartnerVehicleEdit"] = async c =>
            {
                var edit = await host.OpenAsync<PartnerVehicleEditViewModel>(c.Parameters);
                edit.Model.SPZ = "2CD4567";
                await edit.SaveModelAsync();
                return edit.Model;
            };
            var vm = await OpenAsync(host, int.MinValue);
            // With no customer set, there is nothing to pick a vehicle for, so the command is
            // disabled.
            Assert.False(vm.OpenPartnerVehicleInfoCommand.CanExecute());
            await vm.SetOrderOutDocContactRoleCustomerCommand.ExecuteAsync(new DocContactRoleCustomerData { IDContact = 10, IDContactType = 1001, Name = "Novak" });

            await vm.OpenPartnerVehicleInfoCommand.ExecuteAsync();
            // Picking vehicle 20 also copies its plate to the order and loads its 8 stored tyres.
            Assert.Equal((20, "1AB2345", 8), (vm.Model.DocContactRoleVehicle.IDContact, vm.Model.VehicleSPZ, vm.Model.OrderOutFlowStoreExternalCollection.Count));
            await vm.OpenPartnerVehicleEditCommand.ExecuteAsync();
            Assert.Equal(20, host.ShownViews.Last().Parameters["IDContact"]);

            await vm.CreatePartnerVehicleCommand.ExecuteAsync();
            // The create dialog receives owner 2 while the order's customer stays 10; afterwards
            // the order row holds the new plate and two PartnerLink rows of type 3201 point at
            // partner 2.
            Assert.Equal((2, 10), (host.ShownViews.Last().Parameters["IDPartnerOwner"], vm.Model.IDCustomer));
            Assert.Equal(["2CD4567"], await host.QueryAsync<string>("SELECT VehicleSPZ FROM OrderOut WHERE IDDoc = @IDDoc", vm));
            Assert.Equal(2, (await host.QueryAsync<int>("SELECT COUNT(*) FROM PartnerLink WHERE IDPartnerLinked = 2 AND IDPartnerLinkType = 3201")).Single());

            await vm.SetOrderOutDocContactRoleCustomerCommand.ExecuteAsync(new DocContactRoleCustomerData { IDContact = 11, IDContactType = 1003, Name = "Jana" });
            // For customer 11, opening vehicle info only shows the warning resource as the last
            // message.
            await vm.OpenPartnerVehicleInfoCommand.ExecuteAsync();
            Assert.Equal(Resources.OrderOutViewModel_OpenPartnerVehicleInfoWarning, host.Messages.Last());
        }

        [Fact]
        public async Task D4PickedServicesAreAddedToTheirLinesAndSaved()
        {
            using TestHost host = new TestHost();
            host.Views["FlowItemServiceInfo"] = async c =>
            {
                var picker = await host.OpenAsync<FlowItemServiceInfoViewModel>(c.Parameters);
                // Moves into the "Tyres" group and gives every item row an amount of 4; the
                // selection built from those amounts is the dialog result.
                picker.MoveToChildLevelCommand.Execute(picker.Model.First(i => i.ItemName == "Tyres"));
                picker.LevelFlowItemServiceInfoCollection.Where(i => !i.IsGroupItem).ToList().ForEach(i => i.Amount = 4);
                return picker.SelectedFlowItemServiceInfoList;
            };
            var vm = await OpenAsync(host);

            await vm.AddFlowItemServiceCommand.ExecuteAsync();

            var p = host.ShownViews.Single().Parameters;
            // The picker is called with the service sortiment, ordering type 10 and the order's
            // currency, customer and tax rule.
            Assert.Equal((30136, 10, 1, 10, 1), ((int)p["IDItemSortiment"], (int)p["IDOrderingType"], (int)p["IDCurrency"], (int)p["IDContactCustomer"], (int)p["IDTaxRule"]));
            // The order keeps a single PREZ line, now at 8 after 4 were picked, while VYVAZ is
            // appended as a new line; the reopened order shows this as stored.
            Assert.Equal(["PREZ 8 150", "MI2055516V 4 2500", "VYVAZ 4 90"], (await OpenAsync(host)).Model.FlowCollection.Select(i => $"{i.ItemCode} {i.Amount} {i.Price}"));
        }

        [Fact]
        public async Task D4GeneralLinesWorkSourcesAndDeletion()
        {
            using TestHost host = new TestHost();
            View(host, "OrderOutFlowItemDescrAlt", p => ((OrderOutFlow)p["OrderOutFlow"]).ItemNameAlt = "Valve");
            View(host, "OrderOutFlowWorkSource", p => (true, string.Empty, new[] { 1, 3 }));
            var vm = await OpenAsync(host);
            OrderOutFlow change = vm.Model.FlowCollection.First();
            // The description gives the number of work sources followed by their short names.
            Assert.Equal("1: B", vm.GetWorkSourceDescription(change));

            await vm.AddGeneralArticleOrderOutFlowCommand.ExecuteAsync();
            // A general article line is OSTZB, takes the alternative name from the dialog and is
            // numbered 3 after the two seeded lines.
            Assert.Equal(("OSTZB", "Valve", 3), (vm.CurrentOrderOutFlow.ItemCode, vm.CurrentOrderOutFlow.ItemNameAlt, vm.CurrentOrderOutFlow.RowNumber));
            await vm.SetOrderOutFlowWorkSourceCommand.ExecuteAsync(change);
            // Work sources 1 and 3 give "2: B, PN"; a line with no work sources gives an empty
            // string.
            Assert.Equal("2: B, PN", vm.GetWorkSourceDescription(change));
            Assert.Equal(string.Empty, vm.GetWorkSourceDescription(vm.CurrentOrderOutFlow));
            // The seeded second line may not be deleted.
            Assert.False(vm.DeleteFlowCommand.CanExecute(vm.Model.FlowCollection[1]));

            // One Yes answers the delete confirmation.
            Answer(host, MessageResult.Yes);
            await vm.DeleteFlowCommand.ExecuteAsync(vm.CurrentOrderOutFlow);

            // After the reload, PREZ keeps work sources 1 and 3 and the second line has none.
            Assert.Equal(["PREZ 1,3", "MI2055516V "], (await OpenAsync(host)).Model.FlowCollection.Select(i => $"{i.ItemCode} {string.Join(",", i.IDWorkSourceList)}"));
        }

        [Fact]
        public async Task D5StoredTyresAreAddedDiscardedBilledAndKeptInTheWheelStore()
        {
            using TestHost host = new TestHost();
            // The dialog delegates below refer to vm before it is assigned; they only run after
            // OpenAsync has set it.
            OrderOutViewModel vm = null;
            // The editor dialog fills dimension, load and speed indexes and brand through the view
            // model and returns 4 tyres.
            View(host, "OrderOutFlowStoreExternalEdit", p =>
            {
                vm.OrderOutFlowStoreExternalPneuDimension = "225/45 R17";
                vm.OrderOutFlowStoreExternalWeightIndex = "94";
                vm.OrderOutFlowStoreExternalSpeedIndex = "W";
                vm.CurrentOrderOutFlowStoreExternal.PneuBrandModel = "Michelin Pilot Sport 5";
                return 4;
            });
            // The store dialog selects tyre 50203 and restores it when restore is allowed for
            // int.MinValue, otherwise discards it with an empty reason; opening twice therefore
            // discards and then restores.
            host.Views["OrderOutFlowStoreExternal"] = async c =>
            {
                vm.CurrentOrderOutFlowStoreExternal = vm.Model.OrderOutFlowStoreExternalCollection.Single(i => i.ID == 50203);
                if (vm.RestoreOrderOutFlowStoreExternalCommand.CanExecute(int.MinValue))
                {
                    vm.RestoreOrderOutFlowStoreExternalCommand.Execute(int.MinValue);
                }
                else
                {
                    await vm.DiscardOrderOutFlowStoreExternalCommand.ExecuteAsync(string.Empty);
                }
                return null;
            };
            vm = await OpenAsync(host);
            Answer(host, MessageResult.Yes);

            // Adding four tyres of type 20 adds an OSTZB line named from the composed dimension
            // and brand with amount 4; the tread depth list has 20 entries starting at 10.
            await vm.AddOrderOutFlowStoreExternalCommand.ExecuteAsync(20);
            Assert.Equal((20, 10m), (vm.TreadDepthList.Length, vm.TreadDepthList[0].Value));
            Assert.Equal(["205/55 R16", "225/45 R17"], vm.ItemPneuDimensionSelector.Select(i => i.Name));
            Assert.Equal(("OSTZB", "225/45 R17 94W Michelin Pilot Sport 5", 4m), (vm.CurrentOrderOutFlow.ItemCode, vm.CurrentOrderOutFlow.ItemNameAlt, vm.CurrentOrderOutFlow.Amount));

            // The first open discards tyre 50203, adds a LIKV line of 1 and saves, which leaves
            // the model clean and stores the four new tyres.
            await vm.OpenOrderOutFlowStoreExternalCommand.ExecuteAsync();

            Assert.False(vm.Model.IsDirty);
            Assert.Equal(1m, vm.Model.FlowCollection.Single(i => i.ItemCode == "LIKV").Amount);
            Assert.Equal([4], await host.QueryAsync<int>("SELECT COUNT(*) FROM StoreExternal WHERE IDContactVehicle = 20 AND IDStoreExternalType = 20 AND PneuDimension = '225/45 R17 94W' AND IDDoc = 50000"));
            Assert.Equal([50000], await host.QueryAsync<int>("SELECT IDDocDiscard FROM StoreExternal WHERE ID = 50203 AND IsDiscarded = 1"));

            // The second open restores the tyre, which removes both the LIKV line and the discard;
            // the query adds the two counts, so both must be 0.
            await vm.OpenOrderOutFlowStoreExternalCommand.ExecuteAsync();
            Assert.Equal([0], await host.QueryAsync<int>("SELECT (SELECT COUNT(*) FROM OrderOutFlow WHERE ItemCode = 'LIKV') + (SELECT COUNT(*) FROM StoreExternal WHERE IsDiscarded = 1)"));
        }

        [Fact]
        public async Task D5StoredTyresAreCopiedDiscardedRestoredSwappedResetAndTakenFromLines()
        {
            using TestHost host = new TestHost();
            var vm = await OpenAsync(host);
            // Holds the collection itself; after a save the test reads it again from the model.
            var tyres = vm.Model.OrderOutFlowStoreExternalCollection;
            vm.CurrentOrderOutFlowStoreExternal = tyres[0];
            await vm.CopyOrderOutFlowStoreExternalCommand.ExecuteAsync();
            // The copy is appended as the ninth tyre, with location 1, source 50201 and the same
            // dimension.
            Assert.Equal((9, 1, 50201, "205/55 R16 91H"), (tyres.Count, tyres[8].IDContactLocation, tyres[8].IDStoreDescriptorSource, tyres[8].PneuDimension));

            // A discard needs a non-empty reason.
            Assert.False(vm.DiscardOrderOutFlowStoreExternalCommand.CanExecute(string.Empty));
            await vm.DiscardOrderOutFlowStoreExternalCommand.ExecuteAsync("Damaged sidewall");
            // A discarded tyre may be deleted and restored as type 20 but not as type 10;
            // restoring it as 20 clears its location to int.MinValue.
            Assert.Equal((true, true, false, true), (tyres[0].IsDiscarded, vm.DeleteOrderOutFlowStoreExternalCommand.CanExecute(), vm.RestoreOrderOutFlowStoreExternalCommand.CanExecute(10), vm.RestoreOrderOutFlowStoreExternalCommand.CanExecute(20)));
            vm.RestoreOrderOutFlowStoreExternalCommand.Execute(20);
            Assert.Equal((false, 20, int.MinValue), (tyres[0].IsDiscarded, tyres[0].IDStoreExternalType, tyres[0].IDContactLocation));
            vm.CurrentOrderOutFlowStoreExternal = tyres[7];
            await vm.DiscardOrderOutFlowStoreExternalCommand.ExecuteAsync("Worn");
            vm.RestoreOrderOutFlowStoreExternalCommand.Execute(10);
            await vm.SaveModelAsync();
            // Tyre 50208, restored as type 10, is stored with location 2; the query reads that
            // column as text.
            Assert.Equal(["2"], await host.QueryAsync<string>("SELECT IDContactLocation FROM StoreExternal WHERE ID = 50208"));
            tyres = vm.Model.OrderOutFlowStoreExternalCollection;

            vm.CurrentOrderOutFlowStoreExternal = tyres[8];
            vm.DeleteOrderOutFlowStoreExternalCommand.Execute();
            vm.CurrentOrderOutFlowStoreExternal = tyres[4];
            await vm.SwapOrderOutFlowStoreExternalCommand.ExecuteAsync();
            // Deleting the copy brings the count back to 8, and swapping tyre 4 turns it into type
            // 10 at location 3.
            Assert.Equal((8, 10, 3), (tyres.Count, tyres[4].IDStoreExternalType, tyres[4].IDContactLocation));
            await vm.SwapOrderOutFlowStoreExternalCollectionCommand.ExecuteAsync();
            // Swapping the whole collection gives this sequence of types.
            Assert.Equal("10,20,20,20,20,10,10,20", string.Join(",", tyres.Select(i => i.IDStoreExternalType)));

            // Yes confirms the reset; afterwards the tyres are rebuilt from the order lines as
            // type 20, so the four stored rows match one PREZ-line tyre.
            Answer(host, MessageResult.Yes);
            await vm.ResetOrderOutFlowStoreExternalCollectionCommand.ExecuteAsync();
            await vm.AddOrderOutFlowStoreExternalFromFlowOrderOutCommand.ExecuteAsync(20);
            await vm.SaveModelAsync();

            Assert.Equal(Enumerable.Repeat("20 205/55 R16 91V Michelin Primacy 4", 4), await host.QueryAsync<string>("SELECT IDStoreExternalType || ' ' || PneuDimension || ' ' || PneuBrandModel FROM StoreExternal"));
        }

        [Theory]
        [InlineData(0, 8)]
        [InlineData(1, 9)]
        [InlineData(4, 12)]
        public async Task StoredTyreEditorCountGivesTheNumberOfTyres(int count, int expected)
        {
            using TestHost host = new TestHost();
            View(host, "OrderOutFlowStoreExternalEdit", p => count);
            var vm = await OpenAsync(host);

            await vm.AddOrderOutFlowStoreExternalCommand.ExecuteAsync(10);

            // A count of 0 adds nothing and leaves no tyre selected; any other count adds that
            // many tyres to the 8 already there, without showing a message.
            Assert.Equal((expected, count == 0), (vm.Model.OrderOutFlowStoreExternalCollection.Count, vm.CurrentOrderOutFlowStoreExternal == null));
            Assert.Empty(host.Messages);
        }

        [Theory]
        [InlineData(10)]
        [InlineData(20)]
        public async Task DefaultSeasonFollowsTheMonthAndType(int idStoreExternalType)
        {
            using TestHost host = new TestHost();
            View(host, "OrderOutFlowStoreExternalEdit", p => 1);
            var vm = await OpenAsync(host);

            await vm.AddOrderOutFlowStoreExternalCommand.ExecuteAsync(idStoreExternalType);

            // March through August count as spring. A type 10 tyre then gets season Z and a type
            // 20 tyre gets LL, and the other way round for the rest of the year.
            bool isSpring = Today.Month >= 3 && Today.Month <= 8;
            Assert.Equal(isSpring == (idStoreExternalType == 10) ? "Z" : "LL", vm.ItemSeasonDial.GetEntry("ID", vm.CurrentOrderOutFlowStoreExternal.IDSeason).Code);
        }

        [Fact]
        public async Task D6BrandSearchIsDebouncedAndIndexesComposeTheDimension()
        {
            using TestHost host = new TestHost();
            var vm = await OpenAsync(host);

            // The second call starts before the first finishes; the first returns false and only
            // the last returns true and fills the list.
            Task<bool> first = vm.UpdateItemBrandModelListAsync("mich");
            Task<bool> last = vm.UpdateItemBrandModelListAsync(" CONTI ");
            Assert.Equal((false, true), (await first, await last));
            // " CONTI " matches despite its spaces and case, so the search text is trimmed and
            // compared without case.
            Assert.Equal(["Continental PremiumContact 6", "Continental WinterContact TS 870"], vm.ItemBrandModelList);

            await vm.UpdateItemPneuPropValueCollectionsAsync("205", "55", "16");
            // Both index lists for 205/55 R16 end with an empty entry.
            Assert.Equal(["91", "94", "100", ""], vm.ItemPneuWeightIndexList.Select(i => i.Value));
            Assert.Equal(["T", "H", "V", ""], vm.ItemPneuSpeedIndexList.Select(i => i.Value));

            vm.CurrentOrderOutFlowStoreExternal = vm.Model.OrderOutFlowStoreExternalCollection[0];
            // The dimension alone is written as given; once the load and speed indexes are set,
            // "91V" is appended after a space.
            vm.OrderOutFlowStoreExternalPneuDimension = "205/55 R16";
            Assert.Equal("205/55 R16", vm.CurrentOrderOutFlowStoreExternal.PneuDimension);
            vm.OrderOutFlowStoreExternalWeightIndex = "91";
            vm.OrderOutFlowStoreExternalSpeedIndex = "V";
            Assert.Equal("205/55 R16 91V", vm.CurrentOrderOutFlowStoreExternal.PneuDimension);
        }

        [Fact]
        public async Task D7ShippedSupplierGoodsAreTakenIntoStock()
        {
            using TestHost host = new TestHost();
            var vm = await OpenAsync(host);
            // The first line cannot be taken into stock; one Yes confirms it for the second line.
            Assert.False(vm.CreateSupplierExternalStoreInCommand.CanExecute(vm.Model.FlowCollection[0]));
            Answer(host, MessageResult.Yes);

            await vm.CreateSupplierExternalStoreInCommand.ExecuteAsync(vm.Model.FlowCollection[1]);

            OrderOutFlow flow = vm.Model.FlowCollection[1];
            // The line becomes Delivered with no backorder and may be deleted; store 2 now holds 4
            // of item 50011, and the info message comes last.
            Assert.Equal(("Delivered", 0m, true), (flow.B2CFlowStateCode, flow.AmountBackorder, flow.IsFlowDeletable));
            Assert.Equal([4.0], await host.QueryAsync<double>("SELECT Amount FROM StoreStock WHERE IDStore = 2 AND IDItem = 50011"));
            Assert.Equal(Resources.OrderOutViewModel_CreateSupplierExternalStoreInInfo, host.Messages.Last());
        }

        [Fact]
        public async Task D8CloseMovesThePastVATDateSavesAndCloses()
        {
            using TestHost host = new TestHost();
            // Moving every DocDate 30 days back puts the VAT date in the past before the order
            // opens.
            await host.ExecuteAsync("UPDATE DocDate SET Date = @Date", new { Date = Today.AddDays(-30) });
            var vm = await OpenAsync(host);
            vm.Model.FlowCollection[0].ItemNameAlt = "Winter change";
            // The first Yes moves the VAT date and the second accepts closing with backordered
            // lines, in the order of the messages asserted below.
            Answer(host, MessageResult.Yes, MessageResult.Yes);

            await vm.CloseDocCommand.ExecuteAsync();

            Assert.Equal([Resources.OrderOutViewModel_VATDateUpdateRequiredConfirmation, Resources.OrderOutViewModel_FlowWithAmountBackorderConfirmation], host.Messages);
            // The closed order has state 10, is read-only, both DocDate rows are today and the
            // unsaved ItemNameAlt edit was saved.
            Assert.Equal((10, true, Today), (vm.Model.IDState, vm.Model.IsReadOnly, vm.Model.VATDate));
            Assert.Equal([Today, Today], await host.QueryAsync<DateTime>("SELECT Date FROM DocDate WHERE IDDoc = 50000"));
            Assert.Equal(["Winter change"], await host.QueryAsync<string>("SELECT ItemNameAlt FROM OrderOutFlow WHERE ID = 50101"));
        }

        [Theory]
        [InlineData(1, "", "No,Yes", true, false, 2)]
        [InlineData(1, "", "Yes,Yes", true, true, 2)]
        [InlineData(1, "", "Cancel", false, false, 1)]
        [InlineData(30, "", "No", false, false, 1)]
        [InlineData(30, "UPDATE OrderOut SET CreateTime = '2999-01-01 00:00:00'", "Yes", false, false, 2)]
        [InlineData(0, "UPDATE OrderOutFlow SET AmountBackorder = 0; UPDATE OrderOutFlow SET Price = 0 WHERE ID = 50101", "No", false, false, 1)]
        [InlineData(0, "UPDATE OrderOutFlow SET Price = 0 WHERE ID = 50101", "Yes,Yes", true, false, 2)]
        [InlineData(0, "UPDATE OrderOutFlow SET AmountBackorder = 0; DELETE FROM FlowWorkSource", "No", false, false, 1)]
        [InlineData(0, "", "No", false, false, 1)]
        [InlineData(0, "UPDATE OrderOutFlow SET AmountBackorder = 0", "", true, false, 0)]
        public async Task CloseAsksInTurnAndStopsAtTheFirstNo(int vatDaysBack, string setup, string answers, bool closed, bool vatMoved, int questions)
        {
            using TestHost host = new TestHost();
            // Each data row first moves all dates vatDaysBack days back, then runs its own SQL.
            await host.ExecuteAsync("UPDATE DocDate SET Date = @Date;" + setup, new { Date = Today.AddDays(-vatDaysBack) });
            var vm = await OpenAsync(host);
            // Answers come as comma-separated MessageResult names; an empty string queues none.
            Answer(host, answers.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<MessageResult>).ToArray());

            await vm.CloseDocCommand.ExecuteAsync();

            // One day back, a No to the first question still lets the close go on to the backorder
            // question, while thirty days back a No stops it. With no backorder and a current VAT
            // date, the order closes without a question.
            Assert.Equal(questions, host.Messages.Count);
            Assert.Equal([closed ? 10 : 0], await host.QueryAsync<int>("SELECT IDState FROM OrderOut WHERE IDDoc = 50000"));
            // The VAT date is today when it was moved or when it was never moved back.
            Assert.Equal(vatMoved || vatDaysBack == 0, (await host.QueryAsync<DateTime>("SELECT Date FROM DocDate WHERE IDDoc = 50000 AND IDDocDateType = 10010")).Single() == Today);
        }

        [Fact]
        public async Task D9DeleteMarksTheSavedOrderDeletedAndReloads()
        {
            using TestHost host = new TestHost();
            // An unsaved new order cannot be deleted.
            Assert.False((await OpenAsync(host, int.MinValue)).DeleteDocCommand.CanExecute());
            var vm = await OpenAsync(host);
            Answer(host, MessageResult.Yes);

            await vm.DeleteDocCommand.ExecuteAsync();

            // Deleting sets state -1, makes the order read-only and disables the command again;
            // the stored tyres of vehicle 20 are removed.
            Assert.Equal((-1, true, false, "Deleted"), (vm.Model.IDState, vm.Model.IsReadOnly, vm.DeleteDocCommand.CanExecute(), vm.GetStateName(vm.Model.IDState)));
            Assert.Equal([0], await host.QueryAsync<int>("SELECT COUNT(*) FROM StoreExternal WHERE IDContactVehicle = 20"));
        }

        [Fact]
        public async Task D10LookupsNameWhatTheScreenShows()
        {
            using TestHost host = new TestHost();
            var vm = await OpenAsync(host);
            // Before EnsureContactLocationStoreAmountCollection, location 1 shows only its code;
            // afterwards " (4)" is appended, location 2 shows no count and int.MinValue gives an
            // empty code.
            Assert.Equal("A-01", vm.GetContactLocationCodeAndAmount(1));

            await vm.EnsureContactLocationStoreAmountCollection();

            Assert.Equal(["A-01 (4)", "A-02", "", "Supplier external store", "Winter", "Alloy", "Closed", "Tyre fitting", "Petr Novy", "Shipped", "On the vehicle"],
                [vm.GetContactLocationCodeAndAmount(1), vm.GetContactLocationCodeAndAmount(2), vm.GetContactLocationCode(int.MinValue), vm.GetStoreTypeName(2), vm.GetItemSeasonName(2),
                vm.GetItemDiscTypeName("AL"), vm.GetStateName(10), vm.GetWorkTypeName(1), vm.GetWorkSourceName(3), vm.GetB2COrderStateName("Shipped"), vm.GetStoreExternalTypeName(20)]);
            Assert.Equal((true, false), (vm.IsSupplierExternal(2), vm.IsSupplierExternal(1)));
        }

        [Theory]
        [InlineData(true, int.MinValue, 30136)]
        [InlineData(false, 1, 30136)]
        [InlineData(false, int.MinValue, int.MinValue)]
        public async Task ServiceSortimentIsFixedInBELSADEXModeOrFoundInTheBranchCatalog(bool isBELSADEXMode, int idCatalog, int expected)
        {
            using TestHost host = new TestHost();
            // Gives every branch's default catalog the data row's value, int.MinValue included.
            await host.ExecuteAsync("UPDATE ContactBranchInfo SET IDCatalogDefault = @idCatalog", new { idCatalog });
            var vm = await OpenAsync(host);
            // The setting is static and shared, so the finally block sets it back to true even if
            // the command throws.
            Settings.BELSADEXMode = isBELSADEXMode;
            try
            {
                await vm.AddFlowItemServiceCommand.ExecuteAsync();
            }
            finally
            {
                Settings.BELSADEXMode = true;
            }

            // SingleOrDefault(int.MinValue) yields int.MinValue when no picker was shown, as with
            // no default catalog outside BELSADEX mode.
            Assert.Equal(expected, host.ShownViews.Select(i => (int)i.Parameters["IDItemSortiment"]).SingleOrDefault(int.MinValue));
        }

        [Theory]
        [InlineData(10, 1001, 0, true)]
        [InlineData(10, 1001, 1, false)]
        [InlineData(11, 1003, 1, true)]
        public async Task CustomerWithVATNumberMayChangeOnlyOnTheDayOfCreation(int idContact, int idContactType, int daysOld, bool expected)
        {
            using TestHost host = new TestHost();
            // The order is moved to customer idContact and to a creation time 8 hours into the day
            // daysOld days back.
            await host.ExecuteAsync("UPDATE OrderOut SET IDCustomer = @idContact, IDCustomerObjectType = @idContactType, CreateTime = @CreateTime",
                new { idContact, idContactType, CreateTime = Today.AddDays(-daysOld).AddHours(8) });
            var vm = await OpenAsync(host);

            // The method and the command must agree: customer 10 may change only on the day of
            // creation, while customer 11 of type 1003 may change even a day later.
            Assert.Equal((expected, expected), (vm.CanChangePartnerCustomer(), vm.SetOrderOutDocContactRoleCustomerCommand.CanExecute(new DocContactRoleCustomerData { IDContact = 4 })));
        }
    }
}
