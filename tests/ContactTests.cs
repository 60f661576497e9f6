/*
 * Drives the contact view models through a TestHost. Each test opens a view model with a
 * ParameterMap, runs its commands or load methods, and checks the model, the views the host was
 * asked to show, the messages it collected and, after saves, rows read back with SQL. Fake views
 * registered in host.Views by view code return what a picker or editor would. Contact IDs and
 * names in the expectations are those found on a fresh host, plus rows a test inserts itself.
 */
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Client.Components;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.ViewModels.BELSADEX.Contact;
using VELVITO.ViewModels.BELSADEX.Core;
using Xunit;

namespace BELSADEX.Tests
{
    public sealed class ContactTests
    {
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so each key may appear only
        /// once per call.
        /// </summary>
        private static ParameterMap Map(params (string Key, object Value)[] items)
        {
            ParameterMap map = new ParameterMap();
            foreach (var (key, value) in items)
            {
                map.Add(key, value);
            }
            return map;
        }

        /// <summary>
        /// "novak" is expected to hit a single contact, so the model takes contact 10 of type 1001
        /// directly and ResultFound fires; the handler returns a completed task to fit the event's
        /// task-returning signature.
        /// </summary>
        [Fact]
        public async Task QuickSearchOneHitFillsModelAndRaisesResultFound()
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<PartnerQuickSearchViewModel>(Map(("SearchedText", "novak")));
            bool found = false;
            vm.ResultFound += (s, e) => { found = true; return Task.CompletedTask; };

            await vm.SearchCommand.ExecuteAsync();

            Assert.True(found);
            Assert.Equal((10, 1001, "Novak Transport s.r.o."), (vm.Model.IDContact, vm.Model.IDContactType, vm.Model.ContactName));
        }

        [Fact]
        public async Task QuickSearchSeveralHitsOpenPickerAndTakeThePickedRow()
        {
            using TestHost host = new TestHost();
            // Fakes the picker: it opens a PartnerInfoViewModel with the parameters the search
            // sends and returns the row at index 1, expected to be contact 1, so the model shows
            // which row the search took over.
            host.Views["PartnerInfo"] = async c => (await host.OpenAsync<PartnerInfoViewModel>(c.Parameters)).Model[1];
            var vm = await host.OpenAsync<PartnerQuickSearchViewModel>(Map(("SearchedText", "demo tyres"), ("AllowedObjectTypes", new[] { 1001 })));

            await vm.SearchCommand.ExecuteAsync();

            // Single throws unless exactly one view, the PartnerInfo picker, was shown for the
            // several hits within object type 1001.
            Assert.Equal("PartnerInfo", host.ShownViews.Single().Code);
            Assert.Equal(1, vm.Model.IDContact);
        }

        /// <summary>
        /// RemoveContactCommand stays disabled when nothing is found, even though
        /// AllowRemoveContact is set.
        /// </summary>
        [Fact]
        public async Task QuickSearchNoHitShowsWarningAndRaisesResultNotFound()
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<PartnerQuickSearchViewModel>(Map(("SearchedText", "nobody"), ("AllowRemoveContact", true)));
            bool notFound = false;
            vm.ResultNotFound += (s, e) => { notFound = true; return Task.CompletedTask; };

            await vm.SearchCommand.ExecuteAsync();

            Assert.True(notFound);
            Assert.Equal(["No contact was found."], host.Messages);
            Assert.False(vm.RemoveContactCommand.CanExecute());
        }

        /// <summary>
        /// Expected IDs are sorted and comma-joined, empty for none: "s.r.o" alone gives 1 and 10,
        /// role 3010 keeps only 10, and "an" with role 3010 and type 1003 gives 4 and 11.
        /// </summary>
        [Theory]
        [InlineData("a", null, null, null, "")]
        [InlineData("s.r.o", null, null, null, "1,10")]
        [InlineData("s.r.o", new[] { 3010 }, null, null, "10")]
        [InlineData("an", new[] { 3010 }, new[] { 1003 }, null, "4,11")]
        [InlineData("an", new[] { 3200 }, null, null, "")]
        [InlineData("demo", null, null, new[] { "11111111" }, "2")]
        [InlineData("2707", null, null, null, "10")]
        public async Task QuickSearchKeepsToRolesObjectTypesAndExclusions(string text, int[] roles, int[] types, string[] excluded, string expected)
        {
            using TestHost host = new TestHost();
            // Filtering mode keeps several hits as an ID list; null InlineData arrays become empty
            // arrays, which the cases treat as no restriction.
            var vm = await host.OpenAsync<PartnerQuickSearchViewModel>(Map(("SearchedText", text), ("IsInFilteringMode", true),
                ("AllowedRoles", roles ?? []), ("AllowedObjectTypes", types ?? []), ("NumIDExcludedList", excluded ?? [])));

            await vm.SearchCommand.ExecuteAsync();

            // One hit lands in Model.IDContact, several in IDContactList; int.MinValue means no
            // single hit and a null list counts as none.
            int[] ids = vm.Model.IDContact != int.MinValue ? [vm.Model.IDContact] : vm.IDContactList ?? [];
            Assert.Equal(expected, string.Join(",", ids.OrderBy(i => i)));
        }

        /// <summary>
        /// After contact 10 is found and removed, "s.r.o" yields IDs 1 and 10 in the list while
        /// IDContact stays int.MinValue, and filtering mode shows no view at all.
        /// </summary>
        [Fact]
        public async Task QuickSearchInFilteringModePublishesIDListAndRemoveClears()
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<PartnerQuickSearchViewModel>(Map(("SearchedText", "novak"), ("IsInFilteringMode", true), ("AllowRemoveContact", true)));
            await vm.SearchCommand.ExecuteAsync();
            Assert.Equal(10, vm.Model.IDContact);

            vm.RemoveContactCommand.Execute();
            vm.Model.SearchedText = "s.r.o";
            await vm.SearchCommand.ExecuteAsync();

            Assert.Equal([1, 10], vm.IDContactList.OrderBy(i => i));
            Assert.Equal(int.MinValue, vm.Model.IDContact);
            Assert.Empty(host.ShownViews);
        }

        /// <summary>
        /// The XML lists 11 before 1 and rows keep that order; only contact 11 has a partner, 3.
        /// </summary>
        [Fact]
        public async Task PartnerInfoListsContactsWithCustomerPartner()
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<PartnerInfoViewModel>(Map(("ContactIDs", "<Contacts><Contact IDContact=\"11\"/><Contact IDContact=\"1\"/></Contacts>")));

            Assert.Equal([(11, 1003, "Jana Svobodova", 3), (1, 1001, "Demo Tyres s.r.o.", int.MinValue)], vm.Model.Select(i => (i.IDContact, i.IDObjectType, i.Name, i.IDPartner)));

            // Loading with null IDs is expected to empty the list.
            await vm.LoadModelAsync(null);
            Assert.Empty(vm.Model);
        }

        /// <summary>
        /// Company 30 is inserted with the NumID and country the view opens with, so selection
        /// should pick it, read-only yet savable, and saving adds its partner of type 3010 with
        /// Selected 1.
        /// </summary>
        [Fact]
        public async Task PartnerCompanySelectsExistingCompanyReadOnlyAndSavesItsPartner()
        {
            using TestHost host = new TestHost();
            await host.ExecuteAsync("INSERT INTO Contact (IDContact, IDObjectType, Name, NumID, IDCountry) VALUES (30, 1001, 'Old Garage', '99999999', 203)");
            var vm = await host.OpenAsync<PartnerCompanyEditViewModel>(Map(("NumID", "99999999"), ("IDCountry", 203), ("IDPartnerType", 3010)));

            await vm.SelectOrInitializeCommand.ExecuteAsync();
            Assert.Equal((30, "Old Garage", true, true), (vm.IDContact, vm.Model.Name, vm.Model.IsReadOnly, vm.CanSaveModel()));

            await vm.SaveModelAsync();

            Assert.True(vm.Model.IsReadOnly);
            // One value per row is returned, so [1] also proves exactly one such partner row.
            Assert.Equal([1], await host.QueryAsync<int>("SELECT Selected FROM Partner WHERE IDContact = 30 AND IDObjectType = 3010"));
        }

        /// <summary>
        /// Number 45274649 in country 203 offers the ARES action, which fills name, VAT number,
        /// city and legal form 121; saving then stores the company with a partner of type 3010.
        /// </summary>
        [Fact]
        public async Task PartnerCompanyFromARESIsSavedWithItsPartner()
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<PartnerCompanyEditViewModel>(Map(("NumID", "45274649"), ("IDCountry", 203), ("IDPartnerType", 3010)));
            Assert.True(vm.IsInitializeByARESVisible);

            await vm.SelectOrInitializeCommand.ExecuteAsync();
            Assert.Equal(("Pneu Servis Morava a.s.", "CZ45274649", "Olomouc", 121), (vm.Model.Name, vm.Model.VATNum, vm.Model.City, vm.Model.IDLegalForm));

            await vm.SaveModelAsync();

            Assert.False(vm.Model.IsNew);
            // The view model is the parameter source, so @IDContact takes its IDContact after the
            // save.
            Assert.Equal(["Pneu Servis Morava a.s."], await host.QueryAsync<string>("SELECT c.Name FROM Contact c JOIN Partner p ON p.IDContact = c.IDContact AND p.IDObjectType = 3010 WHERE c.IDContact = @IDContact", vm));
            // Reopening the stored company by IDContact shows its NumID and no longer offers ARES.
            var reopened = await host.OpenAsync<PartnerCompanyEditViewModel>(Map(("IDContact", vm.IDContact)));
            Assert.Equal(("45274649", false), (reopened.Model.NumID, reopened.IsInitializeByARESVisible));
        }

        /// <summary>
        /// An unknown number in country 203 enables the command and ends in a warning; country 703
        /// disables it, so running it shows nothing; the name stays empty either way.
        /// </summary>
        [Theory]
        [InlineData("12345678", 203, true)]
        [InlineData("45274649", 703, false)]
        public async Task PartnerCompanyARESNeedsACzechNumberItKnows(string numID, int idCountry, bool warned)
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<PartnerCompanyEditViewModel>(Map(("NumID", numID), ("IDCountry", idCountry)));

            Assert.Equal(warned, vm.InitializeByARESCommand.CanExecute());
            await vm.InitializeByARESCommand.ExecuteAsync();

            Assert.Equal(warned ? ["The registration number was not found in ARES."] : [], host.Messages);
            Assert.Equal(string.Empty, vm.Model.Name);
        }

        /// <summary>
        /// Countries 203 and int.MinValue start with the 5-entry list, 756 with all 8; flipping
        /// ShowAllCountries swaps the counts, and re-initializing the same instance recomputes the
        /// flag from the new country.
        /// </summary>
        [Theory]
        [InlineData(203, false)]
        [InlineData(756, true)]
        [InlineData(int.MinValue, false)]
        public async Task ContactCompanyOffersEUCountriesUnlessItsCountryIsOutside(int idCountry, bool showAll)
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<ContactCompanyViewModel>(Map(("Model", new ContactCompany { IDCountry = idCountry })));

            Assert.Equal(showAll, vm.ShowAllCountries);
            Assert.Equal(showAll ? 8 : 5, vm.CountryDial.Count());
            vm.ShowAllCountries = !showAll;
            Assert.Equal(showAll ? 5 : 8, vm.CountryDial.Count());
            await vm.InitializeAsync(Map(("Model", new ContactCompany { IDCountry = 756 })));
            Assert.True(vm.ShowAllCountries);
            Assert.Equal("Joint-stock company", vm.LegalFormDial.GetEntry("ID", 121).Name);
            Assert.False(vm.VATNumVerifyCommand.CanExecute(ContactVATNumCountry.VerifyMode.Vies));
        }

        /// <summary>
        /// The model passed under "Model" is expected to be kept as the same instance, not a copy.
        /// </summary>
        [Fact]
        public async Task ContactPersonTakesThePersonAndListsGenders()
        {
            using TestHost host = new TestHost();
            ContactPerson person = new ContactPerson { FirstName = "Jan" };
            var vm = await host.OpenAsync<ContactPersonViewModel>(Map(("Model", person)));

            Assert.Same(person, vm.Model);
            Assert.Equal("Female", vm.GenderTypeDial.GetEntry("Code", "F").Name);
        }

        /// <summary>
        /// Country 804 starts with all registration countries; with no brand chosen the series list
        /// holds one entry with ID int.MinValue.
        /// </summary>
        [Fact]
        public async Task ContactVehicleLoadsSeriesAndModelsPerBrandAndSerie()
        {
            using TestHost host = new TestHost();
            ContactVehicle vehicle = new ContactVehicle { IDRegistrationCountry = 804 };
            var vm = await host.OpenAsync<ContactVehicleViewModel>(Map(("Model", vehicle)));
            Assert.True(vm.ShowAllRegistrationCountries);
            Assert.Equal(["Passenger car", "Van", "Truck"], vm.VehicleKindDial.Select(i => i.Name));
            Assert.Equal("Diesel", vm.VehicleFuelDial.GetEntry("ID", 2).Name);
            Assert.Equal("Estate", vm.VehicleBodyworkDial.GetEntry("ID", 2).Name);
            Assert.Equal(int.MinValue, vm.VehicleModelSerieDialEntries.Single().ID);

            // Setting the brand on the model is expected to drop the series to null until they are
            // loaded for it; a second call for brand 1 returns the same object, so each brand's
            // series load once, and the models follow per series.
            vehicle.IDVehicleBrand = 1;
            Assert.Null(vm.VehicleModelSerieDialEntries);
            var series = await vm.EnsureVehicleModelSerieDialLoaded(1);
            Assert.Same(series, await vm.EnsureVehicleModelSerieDialLoaded(1));
            Assert.Equal(["Octavia", "Fabia"], vm.VehicleModelSerieDialEntries.Select(i => i.Name));

            vehicle.IDVehicleModelSerie = 1;
            await vm.EnsureVehicleModelDialLoaded(1);
            Assert.Equal(["Octavia III", "Octavia IV"], vm.VehicleModelDialEntries.Select(i => i.Name));
            Assert.Equal("Skoda", vm.VehicleBrandDial.GetEntry("ID", 1).Name);

            await vm.InitializeAsync(Map(("Model", new ContactVehicle { IDRegistrationCountry = 756 })));
            Assert.True(vm.ShowAllRegistrationCountries);
        }

        /// <summary>
        /// A new vehicle of type 3200 is saved with an owner link of type 3201 to partner
        /// idPartnerOwner; owner contact 10 shows "Novak", while for contact 4 the OwnerName passed
        /// in is not shown.
        /// </summary>
        [Theory]
        [InlineData(10, 2, "Novak")]
        [InlineData(4, 1, "")]
        public async Task PartnerVehicleNewIsSavedWithItsOwnerLink(int idContactOwner, int idPartnerOwner, string ownerName)
        {
            using TestHost host = new TestHost();
            var vm = await host.OpenAsync<PartnerVehicleEditViewModel>(Map(("SPZ", "2BC3456"), ("IDPartnerType", 3200),
                ("IDContactOwner", idContactOwner), ("IDContactTypeOwner", 1001), ("IDPartnerOwner", idPartnerOwner), ("OwnerName", "Novak")));
            Assert.Equal(ownerName, vm.Model.PartnerVehicleLink.OwnerName);

            await vm.SaveModelAsync();

            Assert.NotEqual(int.MinValue, vm.IDContact);
            Assert.Equal([idPartnerOwner], await host.QueryAsync<int>("SELECT l.IDPartnerLinked FROM PartnerLink l JOIN Partner p ON p.IDPartner = l.IDPartner WHERE p.IDContact = @IDContact AND p.IDObjectType = 3200 AND l.IDPartnerLinkType = 3201", vm));
            var reopened = await host.OpenAsync<PartnerVehicleEditViewModel>(Map(("IDContact", vm.IDContact)));
            Assert.Equal(("2BC3456", idContactOwner), (reopened.Model.SPZ, reopened.Model.PartnerVehicleLink.IDContactOwner));
        }

        [Fact]
        public async Task PartnerVehicleInfoListsVehiclesAndReloadsTheEditedOne()
        {
            using TestHost host = new TestHost();
            // The fake editor opens with the parameters it is given, changes the plate, saves and
            // returns its model.
            host.Views["PartnerVehicleEdit"] = async c =>
            {
                var edit = await host.OpenAsync<PartnerVehicleEditViewModel>(c.Parameters);
                edit.Model.SPZ = "9XY9999";
                await edit.SaveModelAsync();
                return edit.Model;
            };
            var vm = await host.OpenAsync<PartnerVehicleInfoViewModel>(Map(("IDContactList", new[] { 20 })));
            PartnerVehicleInfo row = vm.Model.Single();
            Assert.Equal((20, "1AB2345", 10, "Novak Transport s.r.o.", "Passenger car"), (row.IDContact, row.SPZ, row.IDContactOwner, row.OwnerName, vm.GetVehicleKindName(row.IDVehicleKind)));
            // The edit command stays disabled until a row is current.
            Assert.False(vm.OpenPartnerVehicleEditCommand.CanExecute());

            vm.CurrentPartnerVehicleInfo = row;
            await vm.OpenPartnerVehicleEditCommand.ExecuteAsync();

            // The editor gets the current row's IDContact, and the same row object is then
            // expected to show the new plate, so the list updates that row in place.
            Assert.Equal(20, host.ShownViews.Single().Parameters["IDContact"]);
            Assert.Equal("9XY9999", row.SPZ);
        }
    }
}
