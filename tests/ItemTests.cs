/*
 * Tests the service item list, its editor and the service item picker, each test on its own
 * TestHost. The host opens view models, runs SQL through ExecuteAsync and records each view that
 * is shown. The list tests open ServiceItemLiteViewModel and either let the host record the editor
 * it shows or send that editor to a real ServiceItemLiteEditViewModel. The picker tests open the
 * picker through OpenPickerAsync, move between levels with MoveToChildLevelCommand and
 * MoveToParentLevelCommand, and then check the tile collection, the level collection and the
 * selection.
 */
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using VELVITO.Library.BELSADEX.Item;
using VELVITO.Library.Common;
using VELVITO.ViewModels.BELSADEX.Item;
using VELVITO.ViewModels.BELSADEX.Sale;
using Xunit;

namespace BELSADEX.Tests
{
    public sealed class ItemTests
    {
        /// <summary>
        /// Starts from IDItemSortiment 30136 and IDCurrency 2, then writes each extra pair through
        /// the indexer, so a pair can replace a default or add a key. For example, ("IDParent",
        /// 30137) sends three keys and ("IDCurrency", 1) still sends two.
        /// </summary>
        private static Task<FlowItemServiceInfoViewModel> OpenPickerAsync(TestHost host, params (string Key, object Value)[] items)
        {
            ParameterMap map = new ParameterMap { { "IDItemSortiment", 30136 }, { "IDCurrency", 2 } };
            foreach (var (key, value) in items)
            {
                map[key] = value;
            }
            return host.OpenAsync<FlowItemServiceInfoViewModel>(map);
        }

        /// <summary>
        /// Searches the picker's whole Model rather than the visible collections, so it finds a
        /// node on any level; Single throws if the ID is missing or appears twice.
        /// </summary>
        private static FlowItemServiceInfo Node(FlowItemServiceInfoViewModel vm, int id) => vm.Model.Single(i => i.ID == id);

        [Fact]
        public async Task ServiceItemsListWithUnitsAndOpenTheEditorWithPartsLoadedOnce()
        {
            using TestHost host = new TestHost();
            // Assert.Equal compares in sequence, so the list must hold exactly these seven codes
            // in this order.
            var vm = await host.OpenAsync<ServiceItemLiteViewModel>();
            Assert.Equal(["CIST", "DISK", "DUSIK", "GEO", "OSTSL", "PREZ", "VYVAZ"], vm.Model.Select(i => i.ItemCode));
            vm.CurrentServiceItemLite = vm.Model.Single(i => i.ItemCode == "GEO");
            // GetUnitName turns the selected item's IDUnit into the unit name shown next to it.
            Assert.Equal("set", vm.GetUnitName(vm.CurrentServiceItemLite.IDUnit));

            vm.CurrentServiceItemLite = vm.Model.Single(i => i.ItemCode == "PREZ");
            // Opening the editor, emptying every part table and opening it again shows whether the
            // parts are read once: the second editor must still see the counts asserted below.
            await vm.OpenServiceItemLiteEditCommand.ExecuteAsync();
            foreach (string table in new[] { "ItemProp", "ItemService", "ItemText", "ObjectAttributeTree", "PriceListItemDetail" })
            {
                await host.ExecuteAsync("DELETE FROM " + table);
            }
            await vm.OpenServiceItemLiteEditCommand.ExecuteAsync();

            // The item handed to the editor is read from the parameters of the last recorded view,
            // which belongs to the second open.
            var item = (ServiceItemLite)host.ShownViews.Last().Parameters["ServiceItemLite"];
            Assert.Equal(["ServiceItemLiteEdit", "ServiceItemLiteEdit"], host.ShownViews.Select(i => i.Code));
            Assert.Same(vm.CurrentServiceItemLite, item);
            // The tuple compares, in order, the counts of properties, texts, attribute rows and
            // price details, and the item's service kind ID.
            Assert.Equal((2, 2, 1, 1, 1), (item.ItemPropCollection.Count, item.ItemTextCollection.Count, item.ObjectAttributeTreeCollection.Count,
                item.PriceListItemDetailCollection.Count, item.ItemService.IDItemServiceKind));
        }

        [Fact]
        public async Task EditorShowsTheItemWithItsPartsAndACopyOfTheServiceKinds()
        {
            using TestHost host = new TestHost();
            ServiceItemLiteEditViewModel edit = null;
            // Replaces the recorded editor view with a delegate that opens the real edit view
            // model on the same parameters and keeps it in edit; the delegate returns null as the
            // dialog result.
            host.Views["ServiceItemLiteEdit"] = async c => { edit = await host.OpenAsync<ServiceItemLiteEditViewModel>(c.Parameters); return null; };
            var vm = await host.OpenAsync<ServiceItemLiteViewModel>();
            vm.CurrentServiceItemLite = vm.Model.Single(i => i.ItemCode == "PREZ");

            await vm.OpenServiceItemLiteEditCommand.ExecuteAsync();

            Assert.Same(vm.CurrentServiceItemLite, edit.Model);
            Assert.Equal("Work", edit.ItemServiceKindDial.GetEntry("ID", edit.Model.ItemService.IDItemServiceKind).Name);
            // Two reads of ItemServiceKindDial must give different instances, so each read hands
            // out a new list.
            Assert.NotSame(edit.ItemServiceKindDial, edit.ItemServiceKindDial);
            Assert.Equal((150m, 2), (edit.Model.PriceListItemDetailCollection[0].Price, edit.Model.PriceListItemDetailCollection[0].IDPriceRoundValue));
            Assert.Equal(("WEB", "Tyre change on four wheels, fitting included"), (edit.Model.ItemTextCollection[1].TextType, edit.Model.ItemTextCollection[1].Text));
            Assert.Equal(("Duration", "20 min"), (edit.Model.ItemPropCollection[0].Property, edit.Model.ItemPropCollection[0].Value));
            Assert.Equal(("Vehicle kind", "Passenger car"), (edit.Model.ObjectAttributeTreeCollection[0].Attribute, edit.Model.ObjectAttributeTreeCollection[0].Value));
        }

        [Theory]
        [InlineData("PREZ", true, true)]
        [InlineData("OSTSL", true, false)]
        [InlineData("PREZ", false, false)]
        public async Task OnlyEditableItemsOpenAndOnlyWhenTheViewMayShow(string code, bool canShow, bool expected)
        {
            using TestHost host = new TestHost { CanShow = c => canShow };
            var vm = await host.OpenAsync<ServiceItemLiteViewModel>();
            // With nothing selected the command is disabled; the data rows then show that OSTSL
            // stays disabled even when the view may show.
            Assert.False(vm.OpenServiceItemLiteEditCommand.CanExecute());
            vm.CurrentServiceItemLite = vm.Model.Single(i => i.ItemCode == code);

            Assert.Equal(expected, vm.OpenServiceItemLiteEditCommand.CanExecute());
        }

        [Fact]
        public async Task ReloadKeepsTheSelectionByIDOrDropsItWhenTheItemIsGone()
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<ServiceItemLiteViewModel>();
            vm.CurrentServiceItemLite = vm.Model.Single(i => i.ID == 30013);

            // After the reload the same ID must be selected, and the selected object must be one
            // that the new Model contains.
            await vm.RefreshModelAsync();
            Assert.Equal(30013, vm.CurrentServiceItemLite.ID);
            Assert.Contains(vm.CurrentServiceItemLite, vm.Model);

            // Once the ItemService row of 30013 is deleted, the reload no longer lists the item,
            // so the selection becomes null.
            await host.ExecuteAsync("DELETE FROM ItemService WHERE IDItem = 30013");
            await vm.RefreshModelAsync();
            Assert.Null(vm.CurrentServiceItemLite);
        }

        [Fact]
        public async Task PickerWalksTheTreeAndSelectsItemsWithAnAmount()
        {
            using TestHost host = new TestHost();
            var vm = await OpenPickerAsync(host);
            // The root level shows three tiles, while GetChildItems reports four children under
            // 30137.
            Assert.Equal([30137, 30138, 30139], vm.TileFlowItemServiceInfoCollection.Select(i => i.ID));
            Assert.Equal([30140, 30141, 30142, 30143], vm.Model.GetChildItems(30137, true).Select(i => i.ID));

            vm.MoveToChildLevelCommand.Execute(Node(vm, 30137));
            var change = vm.LevelFlowItemServiceInfoCollection[0];
            // The first row on level 30137 is PREZ, with price 6.5 in currency 2 and an optimal
            // amount of 4.
            Assert.Equal(("PREZ", "Tyre change", 6.5m, 2, 4m), (change.ItemCode, change.ItemName, change.Price, change.IDCurrency, change.OptimalAmount));
            Assert.Equal(("€", "pcs"), (vm.GetCurrencySymbol(change.IDCurrency), vm.GetUnitName(change.IDUnit)));
            // A non-zero Amount alone puts the row into SelectedFlowItemServiceInfoList;
            // SetOptimalAmountCommand then replaces 2 with the optimal 4.
            change.Amount = 2;
            Assert.Equal([change], vm.SelectedFlowItemServiceInfoList);
            vm.SetOptimalAmountCommand.Execute(change);
            Assert.Equal(4m, vm.SelectedFlowItemServiceInfoList.Single().Amount);

            // Goes one level deeper to 30142, then climbs twice back to the root, where there is
            // no parent and the parent command is disabled again.
            vm.MoveToChildLevelCommand.Execute(Node(vm, 30142));
            vm.MoveToParentLevelCommand.Execute();
            vm.MoveToParentLevelCommand.Execute();
            Assert.Null(vm.ParentFlowItemServiceInfo);
            Assert.False(vm.MoveToParentLevelCommand.CanExecute());
            Assert.Equal(3, vm.TileFlowItemServiceInfoCollection.Count);
        }

        [Theory]
        [InlineData(int.MinValue, 3, 0)]
        [InlineData(30137, 0, 3)]
        [InlineData(30139, 0, 1)]
        public async Task LevelGoesToTilesOnlyWhenAllAreGroupsAndOneHasAnImage(int idParent, int tiles, int list)
        {
            using TestHost host = new TestHost();
            // Item sortiment 30146 gets an image file name before the picker opens, so the
            // expected counts are those with that image present.
            await host.ExecuteAsync("UPDATE ItemSortiment SET ImageFileName = 'clean.png' WHERE ID = 30146");
            var vm = await OpenPickerAsync(host, ("IDParent", idParent));

            Assert.Equal((tiles, list), (vm.TileFlowItemServiceInfoCollection.Count, vm.LevelFlowItemServiceInfoCollection.Count));
            // At the root the parent is null, which the null-coalescing turns into int.MinValue so
            // it matches the root data row; only a non-root level may move up.
            Assert.Equal((idParent, false, idParent != int.MinValue), (vm.ParentFlowItemServiceInfo?.ID ?? int.MinValue, vm.HasDifferentLevelParents, vm.MoveToParentLevelCommand.CanExecute()));
            // Setting a filter and clearing it again must restore the same split between tiles and
            // list rows.
            vm.FilterText = "x";
            vm.FilterText = string.Empty;
            Assert.Equal((tiles, list), (vm.TileFlowItemServiceInfoCollection.Count, vm.LevelFlowItemServiceInfoCollection.Count));
        }

        [Theory]
        [InlineData(int.MinValue, "", "", false)]
        [InlineData(30137, "", "PREZ VYVAZ Extras", false)]
        [InlineData(int.MinValue, "CISTENI", "CIST", true)]
        [InlineData(int.MinValue, "tyres", "", false)]
        [InlineData(int.MinValue, "a", "PREZ VYVAZ GEO DISK", true)]
        [InlineData(30137, "nitrogen", "DUSIK", true)]
        [InlineData(30138, "nitrogen", "", false)]
        [InlineData(30138, "re", "DISK", false)]
        public async Task FilterFindsItemsBelowTheLevelByCodeOrName(int idLevel, string filter, string expected, bool differentParents)
        {
            using TestHost host = new TestHost();
            var vm = await OpenPickerAsync(host);
            if (idLevel != int.MinValue)
            {
                vm.MoveToChildLevelCommand.Execute(Node(vm, idLevel));
            }

            vm.FilterText = filter;

            // Group rows are named by ItemName and item rows by ItemCode. For example, level 30137
            // with no filter gives "PREZ VYVAZ Extras", two items and one group.
            Assert.Equal(expected, string.Join(" ", vm.LevelFlowItemServiceInfoCollection.Select(i => i.IsGroupItem ? i.ItemName : i.ItemCode)));
            // A match from a deeper group, such as DUSIK found by "nitrogen" under 30137, sets
            // HasDifferentLevelParents; matches that sit directly on the level leave it false.
            Assert.Equal(differentParents, vm.HasDifferentLevelParents);
        }

        [Theory]
        [InlineData(30140, null, true)]
        [InlineData(30140, 4, false)]
        [InlineData(30140, 3, true)]
        [InlineData(30145, null, false)]
        public async Task PresetAmountReachesEveryItemAndOptimalAmountIsSetOnlyWhenPositiveAndDifferent(int id, int? preset, bool expected)
        {
            using TestHost host = new TestHost();
            // The preset is passed as a decimal under "Amount"; both branches of the ternary
            // return the same task type.
            var vm = await (preset == null ? OpenPickerAsync(host) : OpenPickerAsync(host, ("Amount", (decimal)preset)));
            vm.MoveToChildLevelCommand.Execute(Node(vm, 30137));

            // Every node in Model carries the preset, or 0 without one, not just the rows on the
            // visible level.
            Assert.All(vm.Model, i => Assert.Equal((decimal)(preset ?? 0), i.Amount));
            // With a preset, only 30140 and 30141 appear in the selection after moving to 30137.
            Assert.Equal(preset == null ? [] : [30140, 30141], vm.SelectedFlowItemServiceInfoList.Select(i => i.ID));
            // A preset of 4 disables the command for 30140, while 3 or no preset enables it; 30145
            // stays disabled even at amount 0.
            Assert.Equal(expected, vm.SetOptimalAmountCommand.CanExecute(Node(vm, id)));
        }
    }
}
