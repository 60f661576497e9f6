/*
 * Tests of WorkPlanViewModel against a fresh seeded database per fact. Each fact opens the view
 * model, either standalone or embedded in an order's FlowWorkCollection, then edits rows in its
 * Model and calls SaveWorkPlanAsync. It then checks row flags, the messages and views that
 * TestHost recorded, and the database through raw SQL. Answers for a save that asks a question
 * must be queued on host.Answers before that save, because an empty queue answers No. The helpers
 * fix the seed's day, add a new service row and read the joined states of a plan, its requirement
 * and its order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Client.Components;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.Contact;
using VELVITO.ViewModels.BELSADEX.Contact;
using VELVITO.ViewModels.BELSADEX.Properties;
using VELVITO.ViewModels.BELSADEX.Sale;
using Xunit;
using DocResources = BRATEREX.Library.BELSADEX.Properties.Resources;
using PlanResources = BRATEREX.Library.Properties.Resources;

namespace BELSADEX.Tests
{
    /// <summary>
    /// Each fact creates its own TestHost in a using, so its temporary database file is deleted
    /// when the fact ends and no fact sees another's changes.
    /// </summary>
    public sealed class WorkPlanTests
    {
        /// <summary>
        /// The only day the seed's plans fall on; hour offsets are added to its midnight, so
        /// Day.AddHours(10) is 10:00 on that day.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 11, 20);

        /// <summary>
        /// Opens the plan of the seed's day: order 50000's tyre change on bay 1 10-11 (plan 50311,
        /// work line 50301) and the simple training of mechanic 3 13-15 (plan 1).
        /// </summary>
        private static async Task<WorkPlanViewModel> OpenAsync(TestHost host, OrderOut embeddedIn = null)
        {
            // When embeddedIn is given, the order's FlowWorkCollection goes in under the
            // "FlowWorkCollection" key, which makes the plan embedded (E3 sees IsStandalone
            // false); a null map becomes an empty one inside TestHost.OpenAsync.
            var vm = await host.OpenAsync<WorkPlanViewModel>(embeddedIn == null ? null : new ParameterMap { { "FlowWorkCollection", embeddedIn.FlowWorkCollection } });
            // Set before the refresh so that it loads just the seed day; in embedded mode this
            // replaces the dates the view model took from the order, which E3 shows as 10:00.
            vm.DateFrom = vm.DateTill = Day;
            await vm.RefreshModelAsync();
            return vm;
        }

        /// <summary>
        /// Single throws if the ID is missing or repeated, so a fact fails right away when the
        /// expected row was not loaded.
        /// </summary>
        private static WorkPlan Row(WorkPlanViewModel vm, int idWorkPlan) => vm.Model.Single(i => i.IDWorkPlan == idWorkPlan);

        private static WorkPlan NewRow(WorkPlanViewModel vm, int idWorkSource, int hourFrom, int hourTill)
        {
            // The new row is filled as a work of type 2 named "Service" on the given source
            // between the two hours of Day; with no customer, vehicle or SPZ it saves as a simple
            // plan (E2).
            WorkPlan row = vm.Model.Add(int.MinValue);
            (row.IDWorkType, row.IDWorkSource, row.WorkName, row.DateTimeFrom, row.DateTimeTill) = (2, idWorkSource, "Service", Day.AddHours(hourFrom), Day.AddHours(hourTill));
            return row;
        }

        /// <summary>
        /// One string per plan: plan state, requirement state and order state joined by slashes.
        /// COALESCE leaves the last part empty when no order matches, so a simple plan with state
        /// -1 reads "-1/-1/".
        /// </summary>
        private static Task<List<string>> States(TestHost host, int idWorkPlan) => host.QueryAsync<string>(
            "SELECT p.IDState || '/' || r.IDState || '/' || COALESCE(o.IDState, '') FROM WorkPlan p JOIN WorkRequirement r USING (IDWorkRequirement) LEFT JOIN OrderOut o ON o.IDDoc = r.IDDoc WHERE p.IDWorkPlan = @idWorkPlan",
            new { idWorkPlan });

        [Fact]
        public async Task E1PlanListsSimpleAndOrderWorksOfTheRange()
        {
            using TestHost host = new TestHost();
            // The training's requirement gets a note, yet the assertion below expects the simple
            // row's DocNote to be empty, so this column does not feed DocNote.
            await host.ExecuteAsync("UPDATE WorkRequirement SET Note = 'Bring tools' WHERE IDWorkRequirement = 1");
            var vm = await host.OpenAsync<WorkPlanViewModel>();
            await vm.LoadModelRangeAsync(Day, Day);
            // Loading an overlapping range a second time must still leave exactly two rows on Day,
            // so repeated loads do not duplicate rows.
            await vm.LoadModelRangeAsync(Day.AddDays(-1), Day);

            WorkPlan order = Row(vm, 50311), simple = Row(vm, 1);
            Assert.Equal(2, vm.Model.Count(i => i.DateTimeFrom.Date == Day));
            Assert.Equal(("SO202600001", 0, "Customer waits", 1, "Novak Transport s.r.o.", "1AB2345", "Skoda", "Petr Novak", "demo", "A-01"),
                (order.DocNumber, order.IDStateDoc, order.DocNote, order.WorkFlag, order.CustomerName, order.SPZ, order.VehicleBrandName, order.VehicleDriverName, order.DocUserCreateName, order.StoreLocationSummary));
            // An order row carries its order as IDDoc and its work line as IDFlow, while a simple
            // row's IDDoc is its requirement (1 here).
            Assert.Equal((false, 50000, 50301, true, 1, "Training", ""), (order.IsSimpleWorkPlan, order.IDDoc, order.IDFlow, simple.IsSimpleWorkPlan, simple.IDDoc, simple.WorkName, simple.DocNote));
        }

        [Fact]
        public async Task E2NewSimpleRowIsSavedAsAWorkRequirementWithItsPlan()
        {
            using TestHost host = new TestHost();
            var vm = await OpenAsync(host);
            WorkPlan row = NewRow(vm, 2, 8, 9);

            // After the save, IDDoc holds the new WorkRequirement's ID; the row itself is passed
            // as the query arguments, so @IDWorkPlan binds from its property.
            await vm.SaveWorkPlanAsync(row);

            Assert.Equal((false, true, false), (row.IsNew, row.IsSimpleWorkPlan, row.IsDirty));
            Assert.Equal([row.IDDoc], await host.QueryAsync<int>("SELECT IDWorkRequirement FROM WorkPlan WHERE IDWorkPlan = @IDWorkPlan AND IDWorkSource = 2", row));
        }

        [Fact]
        public async Task E3EmbeddedPlanWritesItsRowsBackIntoTheOrder()
        {
            using TestHost host = new TestHost();
            OrderOut order = await OrderOut.GetAsync(50000);
            var vm = await host.OpenAsync<WorkPlanViewModel>(new ParameterMap { { "FlowWorkCollection", order.FlowWorkCollection } });
            // Opened without the helper, the embedded plan takes both dates from the order's work
            // at 10:00.
            Assert.Equal((Day.AddHours(10), Day.AddHours(10), false), (vm.DateFrom, vm.DateTill, vm.IsStandalone));
            WorkPlan row = Row(vm, 50311);
            Assert.True(row.IsCurrentFlowWorkPlan);

            (row.DateTimeTill, row.DocNote, row.WorkFlag) = (Day.AddHours(12), "Call first", 4);
            // Order of calls: save both rows, let UpdateFlowWorkAsync write them into the order's
            // flow works, then save the order. The new 8:00 row on source 2 ends up as a plan of
            // order 50000.
            await vm.SaveWorkPlanAsync(row);
            await vm.SaveWorkPlanAsync(NewRow(vm, 2, 8, 9));
            await vm.UpdateFlowWorkAsync();
            await order.SaveAsync();

            // The row's DocNote and WorkFlag reach the order as DocNote and Flag only through the
            // write-back and order save.
            Assert.Equal(("Call first", 4), (order.DocNote, order.Flag));
            Assert.Equal(["2026-11-20 08:00:00/2", "2026-11-20 10:00:00/1"], await host.QueryAsync<string>(
                "SELECT p.DateTimeFrom || '/' || p.IDWorkSource FROM WorkPlan p JOIN WorkRequirement r USING (IDWorkRequirement) WHERE r.IDDoc = 50000 ORDER BY 1"));
            Assert.Equal(["2026-11-20 12:00:00"], await host.QueryAsync<string>("SELECT DateTimeTill FROM WorkPlan WHERE IDWorkPlan = 50311"));
        }

        [Fact]
        public async Task E4RowEditorLooksUpPartnersVehiclesWorkSourcesAndTypes()
        {
            using TestHost host = new TestHost();
            // Adds source 6 under a new type, so the work source list below must include it.
            await host.ExecuteAsync("INSERT INTO WorkSourceType VALUES (2011, 'BAYX', 'Extra bay', 2010); INSERT INTO WorkSource VALUES (6, 'BAY3', 'Bay 3', 2011, 0, '1')");
            // Scripted views act as the user: PartnerInfo picks contact 11 from the passed IDs,
            // the vehicle page returns the first vehicle, and the edit view creates a vehicle with
            // 1000 km and saves it.
            host.Views["PartnerInfo"] = async c => (await PartnerInfoCollection.GetAsync((string)c.Parameters["ContactIDs"])).Single(i => i.IDContact == 11);
            host.Views["PartnerVehicleInfoPage"] = async c => (await host.OpenAsync<PartnerVehicleInfoViewModel>(c.Parameters)).Model.First();
            host.Views["PartnerVehicleEdit"] = async c =>
            {
                var edit = await host.OpenAsync<PartnerVehicleEditViewModel>(c.Parameters);
                edit.Model.KMState = 1000;
                await edit.SaveModelAsync();
                return edit.Model;
            };
            var vm = await OpenAsync(host);

            Assert.Equal((10, "Novak Transport s.r.o."), await vm.GetPartnerDataAsync("Novak"));
            // The PartnerInfo script returns contact 11, which is what the "a" search yields; a
            // search with no hit returns int.MinValue with an empty name and shows
            // ContactNotFound.
            Assert.Equal((11, "Jana Svobodova"), await vm.GetPartnerDataAsync("a"));
            Assert.Equal((int.MinValue, ""), await vm.GetPartnerDataAsync("zzz"));
            Assert.Equal(Resources.ContactNotFound, host.Messages.Last());

            // "1ab 2" finds 1AB2345 despite the case and the space. An unknown SPZ with no answer
            // queued gets No and returns empty values. After a queued Yes, the edit view creates
            // the vehicle with kmStateUpdated true.
            Assert.Equal((20, 10, "1AB2345", int.MinValue, false), await vm.GetPartnerVehicleDataAsync("1ab 2"));
            Assert.Equal((int.MinValue, int.MinValue, "", int.MinValue, false), await vm.GetPartnerVehicleDataAsync("5XY 0001"));
            host.Answers.Enqueue(MessageResult.Yes);
            var created = await vm.GetPartnerVehicleDataAsync("5XY 0001");
            Assert.Equal(("5XY 0001", 1000, true), (created.foundSPZ, created.kmState, created.kmStateUpdated));
            // "5" now matches both vehicles and goes through the vehicle page view, whose script
            // returns vehicle 20.
            Assert.Equal((20, "PartnerVehicleInfoPage"), ((await vm.GetPartnerVehicleDataAsync("5")).idContactVehicle, host.ShownViews.Last().Code));
            Assert.Equal((20, "1AB2345"), await vm.GetPartnerVehicleDataAsync([20, created.idContactVehicle]));

            Assert.Equal([1, 2, 3, 6], vm.WorkPlaceWorkSourceList.Select(i => i.ID));
            // A type ID with no match returns an empty code, not null.
            Assert.Equal(("SRV", ""), (vm.GetWorkTypeCode(2), vm.GetWorkTypeCode(99)));
            WorkPlan row = Row(vm, 50311);
            Assert.Equal((true, true, true, true), (vm.CanCreateWorkPlan(), vm.CanDeleteWorkPlan(row), vm.CanEditWorkPlan(row), vm.CanChangeWorkPlanWorkSource(row)));
            // Moving the row to source 3 forbids changing its source, and moving it back to 2
            // allows it again.
            row.IDWorkSource = 3;
            Assert.False(vm.CanChangeWorkPlanWorkSource(row));
            row.IDWorkSource = 2;
            Assert.True(vm.CanChangeWorkPlanWorkSource(row));
        }

        [Fact]
        public async Task SimpleRowIsUpdatedThenDeletedAndANewDeletedOneIsNotSaved()
        {
            using TestHost host = new TestHost();
            var vm = await OpenAsync(host);
            WorkPlan row = Row(vm, 1);

            row.DateTimeTill = Day.AddHours(16);
            await vm.SaveWorkPlanAsync(row);
            Assert.False(row.IsDirty);
            Assert.Equal(["2026-11-20 16:00:00"], await host.QueryAsync<string>("SELECT DateTimeTill FROM WorkPlan WHERE IDWorkPlan = 1"));

            // Removing from Model and then saving deletes the row in the database; a new row
            // removed before its first save is never inserted but stays listed by
            // GetDeletedIDWorkPlanList.
            vm.Model.Remove(row);
            await vm.SaveWorkPlanAsync(row);
            WorkPlan added = NewRow(vm, 2, 8, 9);
            vm.Model.Remove(added);
            await vm.SaveWorkPlanAsync(added);

            Assert.Equal([added.IDWorkPlan], vm.Model.GetDeletedIDWorkPlanList());
            Assert.Equal(["-1/-1/"], await States(host, 1));
            // Still two plans and one order, so the removed new row wrote nothing.
            Assert.Equal(["2,1"], await host.QueryAsync<string>("SELECT (SELECT COUNT(*) FROM WorkPlan) || ',' || (SELECT COUNT(*) FROM OrderOut)"));
        }

        [Fact]
        public async Task NewOrderRowOpensTheVehiclesOpenOrderOrCreatesAnOrder()
        {
            using TestHost host = new TestHost();
            var vm = await OpenAsync(host);
            WorkPlan row = NewRow(vm, 2, 8, 9);
            (row.IDContactCustomer, row.IDContactVehicle, row.SPZ, row.DocNote, row.DocKMStateUpdated) = (10, 20, "1AB2345", "Brakes", true);

            // Vehicle 20 already has open order SO202600001: the Yes answer opens it in the
            // WebBrowser view and leaves the row unsaved and new.
            host.Answers.Enqueue(MessageResult.Yes);
            await vm.SaveWorkPlanAsync(row);
            Assert.Equal(string.Format(DocResources.OrderOutOpened_ForVehicle_Exists, "1AB2345", "SO202600001"), host.Messages.Last());
            Assert.Equal(("WebBrowser", "/sale/orderout/50000", true), (host.ShownViews.Last().Code, host.ShownViews.Last().Parameters["Url"], row.IsNew));

            // The second save, with no answer queued, creates a new order holding one flow work
            // that points back to the row's plan.
            await vm.SaveWorkPlanAsync(row);
            OrderOut order = await OrderOut.GetAsync(row.IDDoc);
            FlowWork flowWork = order.FlowWorkCollection.Single();
            Assert.Equal((false, 0, "demo", 10, 20, "Brakes", true), (row.IsNew, row.IDStateDoc, row.DocUserCreateName, order.IDCustomer, order.IDVehicle, order.DocNote, order.KMStateUpdated));
            Assert.Equal((row.IDWorkPlan, row.IDFlow, 2, Day.AddHours(8)), (flowWork.IDWorkPlan, flowWork.ID, flowWork.IDWorkSource, flowWork.DateTimeFrom));

            WorkPlan anonymous = NewRow(vm, 3, 8, 9);
            (anonymous.SPZ, anonymous.CustomerName) = ("9Z99999", "Ann");
            await vm.SaveWorkPlanAsync(anonymous);
            // With only an SPZ and a name, the order goes to customer 4 and gets "SPZ, name" as
            // its internal note.
            Assert.Equal((4, "9Z99999, Ann", false), (anonymous.IDContactCustomer, anonymous.DocNoteInternal, anonymous.IsSimpleWorkPlan));
            Assert.Equal((4, "9Z99999, Ann"), ((await OrderOut.GetAsync(anonymous.IDDoc)).IDCustomer, (await OrderOut.GetAsync(anonymous.IDDoc)).NoteInternal));
        }

        [Fact]
        public async Task OrderRowUpdatesItsPlanAndOrderNoteThenTheWorkFlag()
        {
            using TestHost host = new TestHost();
            // A second plan, 50312, on the same order, so a note saved through one row must show
            // on its sibling.
            await host.ExecuteAsync("INSERT INTO WorkRequirement VALUES (50302, 50000, 2, 0, NULL); INSERT INTO WorkPlan VALUES (50312, 50302, 1, 2, 'MNT', 'Balancing', NULL, '2026-11-20 11:00:00', '2026-11-20 12:00:00', 0)");
            var vm = await OpenAsync(host);
            WorkPlan row = Row(vm, 50311);

            (row.DocNote, row.DateTimeTill) = ("Call first", Day.AddHours(12));
            await vm.SaveWorkPlanAsync(row);
            Assert.Equal(("Call first", false), (Row(vm, 50312).DocNote, row.HasDocNoteChanged));
            // The order's flag is still 1 here; the flag changes only when WorkFlag itself is
            // saved next.
            Assert.Equal(["Call first/1"], await host.QueryAsync<string>("SELECT DocNote || '/' || Flag FROM OrderOut WHERE IDDoc = 50000"));
            Assert.Equal(["2026-11-20 12:00:00"], await host.QueryAsync<string>("SELECT DateTimeTill FROM WorkPlan WHERE IDWorkPlan = 50311"));

            row.WorkFlag = 2;
            await vm.SaveWorkPlanAsync(row);
            Assert.Equal((2, false), ((await host.QueryAsync<int>("SELECT Flag FROM OrderOut WHERE IDDoc = 50000")).Single(), row.HasWorkFlagChanged));

            vm.Model.Remove(row);
            await vm.SaveWorkPlanAsync(row);
            // With another plan still on the order, deleting one row sets only the plan and its
            // requirement to -1; the order keeps state 0 and no confirmation is asked.
            Assert.Equal(["-1/-1/0"], await States(host, 50311));
            Assert.DoesNotContain(Resources.WorkPlanViewModel_DeleteOrderOutConfirmation, host.Messages);
        }

        [Theory]
        [InlineData(0, "-1/-1/-1")]
        [InlineData(10, "-1/-1/10")]
        public async Task DeletedLastOrderRowDeletesTheOrderWhenItMay(int idState, string states)
        {
            using TestHost host = new TestHost();
            // The last row's order is set to the given state: after a Yes, state 0 lets the order
            // go to -1 with an info message, while state 10 keeps it with a warning.
            await host.ExecuteAsync("UPDATE OrderOut SET IDState = @idState WHERE IDDoc = 50000", new { idState });
            var vm = await OpenAsync(host);
            WorkPlan row = Row(vm, 50311);

            vm.Model.Remove(row);
            host.Answers.Enqueue(MessageResult.Yes);
            await vm.SaveWorkPlanAsync(row);

            Assert.Equal([states], await States(host, 50311));
            Assert.Equal([Resources.WorkPlanViewModel_DeleteOrderOutConfirmation, idState == 0 ? Resources.WorkPlanViewModel_DeleteOrderOutInfo : Resources.WorkPlanViewModel_DeleteOrderOutWarning], host.Messages);
        }

        [Fact]
        public async Task ConflictingPlansAreNotSavedButReloadedWithAWarning()
        {
            using TestHost host = new TestHost();
            var vm = await OpenAsync(host);

            // Source 1 from 10 to 12 overlaps order row 50311 on the same source at 10 to 11. The
            // row is not saved, is dropped from the model and a warning is shown.
            WorkPlan simple = NewRow(vm, 1, 10, 12);
            await vm.SaveWorkPlanAsync(simple);
            Assert.DoesNotContain(simple, vm.Model);

            WorkPlan row = Row(vm, 50311);
            (row.IDWorkSource, row.DateTimeFrom, row.DateTimeTill) = (3, Day.AddHours(14), Day.AddHours(16));
            await vm.SaveWorkPlanAsync(row);
            Assert.Equal((1, Day.AddHours(10)), (Row(vm, 50311).IDWorkSource, Row(vm, 50311).DateTimeFrom));

            // A new order row at 12 to 14 on source 3 also overlaps the training, giving the third
            // warning; the table keeps its two plans.
            WorkPlan order = NewRow(vm, 3, 12, 14);
            order.CustomerName = "Ann";
            await vm.SaveWorkPlanAsync(order);

            Assert.Equal(Enumerable.Repeat(PlanResources.WorkPlan_HasConflictWarning, 3), host.Messages);
            Assert.Equal([2], await host.QueryAsync<int>("SELECT COUNT(*) FROM WorkPlan"));

            // A deleted order's work no longer takes its work source.
            await host.ExecuteAsync("UPDATE OrderOut SET IDState = -1 WHERE IDDoc = 50000");
            // Once the order's state is -1, the same 10 to 12 row on source 1 is saved.
            await vm.SaveWorkPlanAsync(NewRow(vm, 1, 10, 12));
            Assert.Equal([3], await host.QueryAsync<int>("SELECT COUNT(*) FROM WorkPlan"));
        }

        [Fact]
        public async Task EmbeddedPlanOverlaysTheOrdersUnsavedFlowWorks()
        {
            using TestHost host = new TestHost();
            OrderOut order = await OrderOut.GetAsync(50000);
            // The order's only flow work is deleted and a new one added in memory only; the
            // embedded plan must show -99 in place of 50311, with the order's number and store
            // location.
            order.FlowWorkCollection.Single().DeleteFlow();
            FlowWork added = await order.FlowWorkCollection.AddAsync(-99);
            (added.IDWorkSource, added.DateTimeFrom, added.DateTimeTill) = (2, Day.AddHours(9), Day.AddHours(10));

            var vm = await OpenAsync(host, order);
            await vm.LoadModelRangeAsync(Day, Day);

            Assert.Equal([-99, 1], vm.Model.Select(i => i.IDWorkPlan).OrderBy(i => i));
            Assert.Equal((true, 2, "SO202600001", "A-01"), (Row(vm, -99).IsCurrentFlowWorkPlan, Row(vm, -99).IDWorkSource, Row(vm, -99).DocNumber, Row(vm, -99).StoreLocationSummary));

            await host.ExecuteAsync("UPDATE OrderOut SET IDState = 10 WHERE IDDoc = 50000");
            // Reopened on an order in state 10, the order row is read-only, and the plan allows
            // neither editing it nor creating rows.
            vm = await OpenAsync(host, await OrderOut.GetAsync(50000));
            Assert.Equal((true, false, false), (Row(vm, 50311).IsReadOnly, vm.CanEditWorkPlan(Row(vm, 50311)), vm.CanCreateWorkPlan()));
        }
    }
}
