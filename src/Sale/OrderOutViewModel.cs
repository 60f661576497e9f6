/*
 * Backs the editor for an outgoing-order document. It loads an OrderOut model, or creates a new
 * one, from the "IDDoc" parameter, and exposes lookup dials and commands to the view. Each command
 * pairs a Can... guard, which checks IsBusy and model state, with a handler that calls model
 * methods, opens views or asks questions through MessageSupport. Most edits either replace Model
 * with the object a server call returns or end in SaveModelAsync, and OnModelChanged keeps IDDoc
 * and the selected line matched to the current model. A second workflow edits external-store
 * entries through a view that receives this view model, so the selection properties here hold that
 * dialog's state. Supporting lists are loaded once by Ensure... methods and cached.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.ComponentModel;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Extensions;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using VELVITO.Library.Core;
using VELVITO.Library.Common;
using VELVITO.Library.Contact;
using VELVITO.Library.Doc;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.Library.BELSADEX.Item;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.Item;
using VELVITO.Library.Sale;
using VELVITO.Library.Store;
using VELVITO.ViewModels.BELSADEX.Models;
using VELVITO.ViewModels.BELSADEX.Properties;

namespace VELVITO.ViewModels.BELSADEX.Sale
{
	public sealed class OrderOutViewModel : ViewModelBase<OrderOut>
	{
		#region variables

		/// <summary>
		/// Item codes passed to the model to add a general article or general service line.
		/// AddGeneralItemOrderOutFlow also uses them to find the line it just added, so each value
		/// must equal the ItemCode the model gives that line.
		/// </summary>
		private const string GeneralArticleItemCode = "OSTZB";
		private const string GeneralServiceItemCode = "OSTSL";

		/// <summary>
		/// Replaced and cancelled on every UpdateItemBrandModelListAsync call, so only the newest
		/// search can publish its result. It starts as a live source so that the first call has
		/// something to cancel.
		/// </summary>
		private CancellationTokenSource _itemBrandModelListCancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Both index lists start with only the empty choice, so bound pickers have an entry before
		/// any index collection is loaded. InitializeOrderOutFlowStoreExternal puts them back in
		/// this state.
		/// </summary>
		private ItemPneuPropItem[] _itemPneuWeightIndexList = new[] { ItemPneuPropItem.Empty() };
		private ItemPneuPropItem[] _itemPneuSpeedIndexList = new[] { ItemPneuPropItem.Empty() };

		/// <summary>
		/// The Code of each criteria object names the view a command opens. Guards pass these
		/// objects to CanShowView, so a command is disabled when its view cannot be shown. Handlers
		/// build fresh criteria from the Code together with their own parameters.
		/// </summary>
		private ViewCriteria _flowItemServiceInfoCriteria = new ViewCriteria("FlowItemServiceInfo");
		private ViewCriteria _orderOutFlowItemDescrAlt = new ViewCriteria("OrderOutFlowItemDescrAlt");
		private ViewCriteria _orderOutFlowStoreExternalCriteria = new ViewCriteria("OrderOutFlowStoreExternal");
		private ViewCriteria _orderOutFlowStoreExternalEditCriteria = new ViewCriteria("OrderOutFlowStoreExternalEdit");
		private ViewCriteria _orderOutFlowWorkSourceCriteria = new ViewCriteria("OrderOutFlowWorkSource");
		private ViewCriteria _partnerCompanyEditCriteria = new ViewCriteria("PartnerCompanyEdit");
		private ViewCriteria _partnerVehicleEditCriteria = new ViewCriteria("PartnerVehicleEdit");
		private ViewCriteria _partnerVehicleInfoCriteria = new ViewCriteria("PartnerVehicleInfoPage");

		#endregion variables

		#region lifetime

		/// <summary>
		/// Generic commands pass their argument (a store type id, an order line, a note or a data
		/// object) to both their guard and their handler, so the guard always judges the same value
		/// the handler will receive.
		/// </summary>
		public OrderOutViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
			: base(exceptionHandler, viewService)
		{
			AddFlowItemServiceCommand = new AsyncCommand(
				AddFlowItemService,
				CanAddFlowItemService,
				Properties.Resources.OrderOutViewModel_AddFlowItemServiceCommand,
				CommandManager);

			AddGeneralArticleOrderOutFlowCommand = new AsyncCommand(
				AddGeneralArticleOrderOutFlow,
				CanAddGeneralArticleOrderOutFlow,
				Properties.Resources.OrderOutViewModel_AddGeneralArticleOrderOutFlowCommand,
				CommandManager);

			AddGeneralServiceOrderOutFlowCommand = new AsyncCommand(
				AddGeneralServiceOrderOutFlow,
				CanAddGeneralServiceOrderOutFlow,
				Properties.Resources.OrderOutViewModel_AddGeneralServiceOrderOutFlowCommand,
				CommandManager);

			// The int argument is the external store type id. AddOrderOutFlowStoreExternal offers
			// to add a general article only for type 20, and GetDefaultIDSeason chooses the season
			// for types 10 and 20.
			AddOrderOutFlowStoreExternalCommand = new AsyncCommand<int>(
				AddOrderOutFlowStoreExternal,
				CanAddOrderOutFlowStoreExternal,
				Properties.Resources.OrderOutViewModel_AddOrderOutFlowStoreExternalCommand,
				CommandManager);

			AddOrderOutFlowStoreExternalFromFlowOrderOutCommand = new AsyncCommand<int>(
				AddOrderOutFlowStoreExternalFromFlowOrderOut,
				CanAddOrderOutFlowStoreExternalFromFlowOrderOut,
				Properties.Resources.OrderOutViewModel_AddOrderOutFlowStoreExternalFromFlowOrderOutCommand,
				CommandManager);

			CancelSupplierExternalStoreInCommand = new AsyncCommand<OrderOutFlow>(
				CancelSupplierExternalStoreIn,
				CanCancelSupplierExternalStoreIn,
				Properties.Resources.OrderOutViewModel_CancelSupplierExternalStoreInCommand,
				CommandManager);

			CloseDocCommand = new AsyncCommand(
				CloseDoc,
				CanCloseDoc,
				Properties.Resources.OrderOutViewModel_CloseDocCommand,
				CommandManager);

			CopyOrderOutFlowStoreExternalCommand = new AsyncCommand(
				CopyOrderOutFlowStoreExternal,
				CanCopyOrderOutFlowStoreExternal,
				Properties.Resources.OrderOutViewModel_CopyOrderOutFlowStoreExternalCommand,
				CommandManager);

			CreatePartnerCustomerCommand = new AsyncCommand(
				CreatePartnerCustomer,
				CanCreatePartnerCustomer,
				string.Empty,
				CommandManager);

			CreatePartnerVehicleCommand = new AsyncCommand(
				CreatePartnerVehicle,
				CanCreatePartnerVehicle,
				string.Empty,
				CommandManager);

			CreateSupplierExternalStoreInCommand = new AsyncCommand<OrderOutFlow>(
				CreateSupplierExternalStoreIn,
				CanCreateSupplierExternalStoreIn,
				Properties.Resources.OrderOutViewModel_CreateSupplierExternalStoreInCommand,
				CommandManager);

			DeleteDocCommand = new AsyncCommand(
				DeleteDoc,
				CanDeleteDoc,
				Properties.Resources.DeleteCommand,
				CommandManager);

			DeleteFlowCommand = new AsyncCommand<OrderOutFlow>(
				DeleteFlow,
				CanDeleteFlow,
				Properties.Resources.OrderOutViewModel_DeleteFlowCommand,
				CommandManager);

			// Synchronous, because deleting an external-store entry only marks the entry on the
			// model and clears the selection. Nothing is awaited or saved.
			DeleteOrderOutFlowStoreExternalCommand = new RelayCommand(
				DeleteOrderOutFlowStoreExternal,
				CanDeleteOrderOutFlowStoreExternal,
				Properties.Resources.OrderOutViewModel_DeleteOrderOutFlowStoreExternalCommand,
				CommandManager);

			DiscardOrderOutFlowStoreExternalCommand = new AsyncCommand<string>(
				DiscardOrderOutFlowStoreExternal,
				CanDiscardOrderOutFlowStoreExternal,
				Properties.Resources.OrderOutViewModel_DiscardOrderOutFlowStoreExternalCommand,
				CommandManager);

			OpenOrderOutFlowItemDescrAltCommand = new AsyncCommand(
				OpenOrderOutFlowItemDescrAlt,
				CanOpenOrderOutFlowItemDescrAlt,
				Properties.Resources.OrderOutViewModel_OpenOrderOutFlowItemDescrAltCommand,
				CommandManager);

			OpenOrderOutFlowStoreExternalCommand = new AsyncCommand(
				OpenOrderOutFlowStoreExternal,
				CanOpenOrderOutFlowStoreExternal,
				Properties.Resources.OrderOutViewModel_OpenOrderOutFlowStoreExternalCommand,
				CommandManager);

			OpenPartnerCustomerEditCommand = new AsyncCommand(
				OpenPartnerCustomerEdit,
				CanOpenPartnerCustomerEdit,
				string.Empty,
				CommandManager);

			OpenPartnerVehicleEditCommand = new AsyncCommand(
				OpenPartnerVehicleEdit,
				CanOpenPartnerVehicleEdit,
				string.Empty,
				CommandManager);

			OpenPartnerVehicleInfoCommand = new AsyncCommand(
				OpenPartnerVehicleInfo,
				CanOpenPartnerVehicleInfo,
				string.Empty,
				CommandManager);

			ResetOrderOutFlowStoreExternalCollectionCommand = new AsyncCommand(
				ResetOrderOutFlowStoreExternalCollection,
				CanResetOrderOutFlowStoreExternalCollection,
				Properties.Resources.OrderOutViewModel_ResetOrderOutFlowStoreExternalCollectionCommand,
				CommandManager);

			// int.MinValue as the argument means "restore without a type". Any other value
			// restores the entry to that store type; both the guard and the handler use this rule.
			RestoreOrderOutFlowStoreExternalCommand = new RelayCommand<int>(
				RestoreOrderOutFlowStoreExternal,
				CanRestoreOrderOutFlowStoreExternal,
				Properties.Resources.OrderOutViewModel_RestoreOrderOutFlowStoreExternalCommand,
				CommandManager);

			SetOrderOutDocContactRoleCustomerCommand = new AsyncCommand<DocContactRoleCustomerData>(
				SetOrderOutDocContactRoleCustomer,
				CanSetOrderOutDocContactRoleCustomer,
				string.Empty,
				CommandManager);

			SetOrderOutDocContactRoleVehicleCommand = new AsyncCommand<DocContactRoleVehicleData>(
				SetOrderOutDocContactRoleVehicle,
				CanSetOrderOutDocContactRoleVehicle,
				string.Empty,
				CommandManager);

			SetOrderOutFlowWorkSourceCommand = new AsyncCommand<OrderOutFlow>(
				SetOrderOutFlowWorkSource,
				CanSetOrderOutFlowWorkSource,
				Properties.Resources.OrderOutViewModel_SetOrderOutFlowWorkSourceCommand,
				CommandManager);

			SwapOrderOutFlowStoreExternalCommand = new AsyncCommand(
				SwapOrderOutFlowStoreExternal,
				CanSwapOrderOutFlowStoreExternal,
				Properties.Resources.OrderOutViewModel_SwapOrderOutFlowStoreExternalCommand,
				CommandManager);

			SwapOrderOutFlowStoreExternalCollectionCommand = new AsyncCommand(
				SwapOrderOutFlowStoreExternalCollection,
				CanSwapOrderOutFlowStoreExternalCollection,
				Properties.Resources.OrderOutViewModel_SwapOrderOutFlowStoreExternalCollectionCommand,
				CommandManager);
		}

		#endregion lifetime

		#region properties: basic

		/// <summary>
		/// int.MinValue means there is no document yet: LoadModelCore then creates a new one.
		/// OnModelChanged later copies the id of the loaded or created model into this property.
		/// </summary>
		public int IDDoc { get; private set; } = int.MinValue;

		#endregion properties: basic

		#region properties: dial and dial collection

		/// <summary>
		/// Dials are fetched from DialContainer on every access. Each code read this way is listed
		/// in GetRequiredDialCodes.
		/// </summary>
		public Dial B2COrderStateDial => (Dial)DialContainer.GetDial("B2COrderStateDialX");
		/// <summary>
		/// Unlike the other dials, this one is cached after its first access as the result of
		/// GetClone(true), not fetched from the container each time.
		/// </summary>
		public ContactLocationDial ContactLocationDial => _contactLocationDial ??= ((ContactLocationDial)DialContainer.GetDial("ContactLocationDialX")).GetClone(true);
		private ContactLocationDial _contactLocationDial;
		/// <summary>
		/// Stays null until EnsureContactLocationStoreAmountCollection loads it. While it is null,
		/// GetContactLocationCodeAndAmount shows the location code without an amount.
		/// </summary>
		public ContactLocationStoreAmountCollection ContactLocationStoreAmountCollection { get => _contactLocationStoreAmountCollection; private set => SetProperty(ref _contactLocationStoreAmountCollection, value); }
		private ContactLocationStoreAmountCollection _contactLocationStoreAmountCollection;
		public ContactWebShopSettingDial ContactWebShopSettingDial => (ContactWebShopSettingDial)DialContainer.GetDial("ContactWebShopSettingDialX");
		public CurrencyDial CurrencyDial => (CurrencyDial)DialContainer.GetDial("CurrencyX");
		public Dial ItemDiscTypeDial => (Dial)DialContainer.GetDial("ItemDiscTypeDialX");
		public Dial ItemSeasonDial => (Dial)DialContainer.GetDial("ItemSeasonDialX");
		public Dial OrderOutWorkFlagFullDial => (Dial)DialContainer.GetDial("OrderOutWorkFlagFullDialX");
		public Dial StateDial => (Dial)DialContainer.GetDial("StateX");
		public Dial StoreExternalTypeDial => (Dial)DialContainer.GetDial("StoreExternalTypeX");
		public StoreInfoDial StoreInfoDial => (StoreInfoDial)DialContainer.GetDial("StoreInfoDialX");
		public WorkSourceDial WorkSourceDial => (WorkSourceDial)DialContainer.GetDial("WorkSourceDialX");
		public WorkTypeDial WorkTypeDial => (WorkTypeDial)DialContainer.GetDial("WorkTypeDialX");

		#endregion properties: dial and dial collection

		#region properties: commands

		public AsyncCommand AddFlowItemServiceCommand { get; private set; }
		public AsyncCommand AddGeneralArticleOrderOutFlowCommand { get; private set; }
		public AsyncCommand AddGeneralServiceOrderOutFlowCommand { get; private set; }
		public AsyncCommand<int> AddOrderOutFlowStoreExternalCommand { get; private set; }
		public AsyncCommand<int> AddOrderOutFlowStoreExternalFromFlowOrderOutCommand { get; private set; }
		public AsyncCommand<OrderOutFlow> CancelSupplierExternalStoreInCommand { get; private set; }
		public AsyncCommand CloseDocCommand { get; private set; }
		public AsyncCommand CopyOrderOutFlowStoreExternalCommand { get; private set; }
		public AsyncCommand CreatePartnerCustomerCommand { get; private set; }
		public AsyncCommand CreatePartnerVehicleCommand { get; private set; }
		public AsyncCommand<OrderOutFlow> CreateSupplierExternalStoreInCommand { get; private set; }
		public AsyncCommand DeleteDocCommand { get; set; }
		public AsyncCommand<OrderOutFlow> DeleteFlowCommand { get; private set; }
		public RelayCommand DeleteOrderOutFlowStoreExternalCommand { get; private set; }
		public AsyncCommand<string> DiscardOrderOutFlowStoreExternalCommand { get; private set; }
		public AsyncCommand OpenOrderOutFlowItemDescrAltCommand { get; private set; }
		public AsyncCommand OpenOrderOutFlowStoreExternalCommand { get; private set; }
		public AsyncCommand OpenPartnerCustomerEditCommand { get; private set; }
		public AsyncCommand OpenPartnerVehicleEditCommand { get; private set; }
		public AsyncCommand OpenPartnerVehicleInfoCommand { get; private set; }
		public AsyncCommand ResetOrderOutFlowStoreExternalCollectionCommand { get; private set; }
		public RelayCommand<int> RestoreOrderOutFlowStoreExternalCommand { get; private set; }
		public AsyncCommand<DocContactRoleCustomerData> SetOrderOutDocContactRoleCustomerCommand { get; private set; }
		public AsyncCommand<DocContactRoleVehicleData> SetOrderOutDocContactRoleVehicleCommand { get; private set; }
		public AsyncCommand<OrderOutFlow> SetOrderOutFlowWorkSourceCommand { get; private set; }
		public AsyncCommand SwapOrderOutFlowStoreExternalCommand { get; private set; }
		public AsyncCommand SwapOrderOutFlowStoreExternalCollectionCommand { get; private set; }

		#endregion properties: commands

		#region properties: selection

		/// <summary>
		/// The selected order line. OnModelChanged points it at the line with the same ID in each
		/// new model, or sets it to null when no such line exists. The alternate-description dialog
		/// and its guard work on this line.
		/// </summary>
		public OrderOutFlow CurrentOrderOutFlow
		{
			get => _currentOrderOutFlow; set => SetProperty(ref _currentOrderOutFlow, value);
		}
		private OrderOutFlow _currentOrderOutFlow;

		/// <summary>
		/// The selected external-store entry. The edit dialog works on it through this view model,
		/// and UpdateOrderOutFlowStoreExternalPneuDimension writes the composed dimension text into
		/// it.
		/// </summary>
		public OrderOutFlowStoreExternal CurrentOrderOutFlowStoreExternal
		{
			get => _currentOrderOutFlowStoreExternal;
			set => SetProperty(ref _currentOrderOutFlowStoreExternal, value);
		}
		private OrderOutFlowStoreExternal _currentOrderOutFlowStoreExternal;

		/// <summary>
		/// A count for the edit dialog, set to 4 by InitializeOrderOutFlowStoreExternal.
		/// AddOrderOutFlowStoreExternal uses the value the dialog returns, not this property, to
		/// decide how many copies to make.
		/// </summary>
		public int OrderOutFlowStoreExternalCount { get => _orderOutFlowStoreExternalCount; set => SetProperty(ref _orderOutFlowStoreExternalCount, value); }
		private int _orderOutFlowStoreExternalCount;
		/// <summary>
		/// Each of these three setters calls UpdateOrderOutFlowStoreExternalPneuDimension, so
		/// changing the dimension or either index at once rewrites the current entry's
		/// PneuDimension.
		/// </summary>
		public string OrderOutFlowStoreExternalPneuDimension { get => _orderOutFlowStoreExternalPneuDimension; set => SetProperty(ref _orderOutFlowStoreExternalPneuDimension, value, OnOrderOutFlowStoreExternalPneuDimensionChanged); }
		private string _orderOutFlowStoreExternalPneuDimension;
		public string OrderOutFlowStoreExternalWeightIndex { get => _orderOutFlowStoreExternalWeightIndex; set => SetProperty(ref _orderOutFlowStoreExternalWeightIndex, value, OnOrderOutFlowStoreExternalWeightIndexChanged); }
		private string _orderOutFlowStoreExternalWeightIndex;
		public string OrderOutFlowStoreExternalSpeedIndex { get => _orderOutFlowStoreExternalSpeedIndex; set => SetProperty(ref _orderOutFlowStoreExternalSpeedIndex, value, OnOrderOutFlowStoreExternalSpeedIndexChanged); }
		private string _orderOutFlowStoreExternalSpeedIndex;

		#endregion properties: selection

		#region properties: supporting data

		/// <summary>
		/// Search suggestions. Only UpdateItemBrandModelListAsync sets this list, and only for the
		/// newest search that was not superseded.
		/// </summary>
		public string[] ItemBrandModelList { get => _itemBrandModelList; private set => SetProperty(ref _itemBrandModelList, value); }
		private string[] _itemBrandModelList;

		public ItemPneuPropItem[] ItemPneuWeightIndexList { get => _itemPneuWeightIndexList; private set => SetProperty(ref _itemPneuWeightIndexList, value); }
		public ItemPneuPropItem[] ItemPneuSpeedIndexList { get => _itemPneuSpeedIndexList; private set => SetProperty(ref _itemPneuSpeedIndexList, value); }

		#endregion properties: supporting data

		#region properties: loaded supporting lists

		/// <summary>
		/// Loaded once by EnsureItemPneuDimensionSelector and kept for later openings of the edit
		/// dialog.
		/// </summary>
		public ItemPneuDimensionSelector ItemPneuDimensionSelector { get => _itemPneuDimensionSelector; private set => SetProperty(ref _itemPneuDimensionSelector, value); }
		private ItemPneuDimensionSelector _itemPneuDimensionSelector;

		/// <summary>
		/// Raw index values for the width, profile and dimension most recently requested.
		/// ItemPneuWeightIndexList and ItemPneuSpeedIndexList are the display lists derived from
		/// these collections.
		/// </summary>
		public ItemPneuPropValueCollection ItemPneuWeightIndexCollection { get => _itemPneuWeightIndexCollection; private set => SetProperty(ref _itemPneuWeightIndexCollection, value); }
		private ItemPneuPropValueCollection _itemPneuWeightIndexCollection;

		public ItemPneuPropValueCollection ItemPneuSpeedIndexCollection { get => _itemPneuSpeedIndexCollection; private set => SetProperty(ref _itemPneuSpeedIndexCollection, value); }
		private ItemPneuPropValueCollection _itemPneuSpeedIndexCollection;

		/// <summary>
		/// The catalog hierarchy for the user's branch, loaded on first need by
		/// EnsureSortimentTree. It is empty when the branch has no default catalog.
		/// </summary>
		public HierarchySelectCollection SortimentTree { get => _sortimentTree; private set => SetProperty(ref _sortimentTree, value); }
		private HierarchySelectCollection _sortimentTree;

		/// <summary>
		/// Built once, locally, by EnsureTreadDepthList; no server call is involved.
		/// </summary>
		public DecimalItem[] TreadDepthList { get => _treadDepthList; private set => SetProperty(ref _treadDepthList, value); }
		private DecimalItem[] _treadDepthList;

		#endregion

		#region methods

		/// <summary>
		/// When the "IDDoc" parameter is missing, the value stays int.MinValue, and LoadModelCore
		/// then creates a new document instead of fetching one.
		/// </summary>
		protected override void InitializeParameters(ParameterMap parameters)
		{
			IDDoc = parameters.GetValue("IDDoc", int.MinValue);
		}

		/// <summary>
		/// Resets the dialog state before the edit view opens for a new entry. The dimension and
		/// index setters fire the update hook here, but the dimension is empty, so nothing is
		/// written into the entry.
		/// </summary>
		private void InitializeOrderOutFlowStoreExternal()
		{
			OrderOutFlowStoreExternalCount = 4;
			OrderOutFlowStoreExternalPneuDimension = string.Empty;
			OrderOutFlowStoreExternalWeightIndex = string.Empty;
			OrderOutFlowStoreExternalSpeedIndex = string.Empty;
			ItemPneuWeightIndexCollection = ItemPneuPropValueCollection.Empty();
			ItemPneuSpeedIndexCollection = ItemPneuPropValueCollection.Empty();
			ItemPneuWeightIndexList = new[] { ItemPneuPropItem.Empty() };
			ItemPneuSpeedIndexList = new[] { ItemPneuPropItem.Empty() };
		}

		/// <summary>
		/// Codes handed to the base class for loading. Every code that this class reads through
		/// DialContainer.GetDial is in this list.
		/// </summary>
		protected override string[] GetRequiredDialCodes()
		{
			return new[]
			{
				"AccountTypeX",
				"AttributeX",
				"B2COrderStateDialX",
				"ContactBranchInfoDialX",
				"ContactLocationDialX",
				"ContactUserActiveDialX",
				"ContactUserFullDialX",
				"ContactWebShopSettingDialX",
				"CountryX",
				"CurrencyX",
				"DocCancelReasonTypeX",
				"DocContactRoleTypeX",
				"DocDateTypeX",
				"DocDiscountTypeX",
				"DocNumberTypeX",
				"DocPriceTypeX",
				"DocTextTypeX",
				"FlowDiscountTypeX",
				"FlowPriceTypeX",
				"ItemDiscTypeDialX",
				"ItemSeasonDialX",
				"ObjectContactTypeX",
				"OrderOutWorkFlagFullDialX",
				"PartnerAnonymousX",
				"PaymentTypeX",
				"PayTypeX",
				"PositionX",
				"PriceRoundValueX",
				"StateX",
				"StoreExternalTypeX",
				"StoreInfoDialX",
				"TaxDialX",
				"TaxTypeX",
				"UnitX",
				"VehicleKindDialX",
				"WorkSourceDialX",
				"WorkTypeDialX"
			};
		}

		/// <summary>
		/// An existing document is fetched by id. Otherwise a new one is created with the literal
		/// arguments 10003 and 10 and the current user's branch and owner.
		/// </summary>
		protected override async Task LoadModelCore()
		{
			Model = IDDoc != int.MinValue
				? await OrderOut.GetAsync(IDDoc)
				: await OrderOut.NewAsync(10003, ApplicationContext.User.Identity.IDBranch, ApplicationContext.User.Identity.IDOwner, 10);
		}

		/// <summary>
		/// Returns a completed task once the selector is loaded, so opening the dialog again does
		/// not fetch it again.
		/// </summary>
		private Task EnsureItemPneuDimensionSelector()
		{
			return ItemPneuDimensionSelector != null ? Task.CompletedTask : LoadItemPneuDimensionSelector();
		}

		private async Task LoadItemPneuDimensionSelector()
		{
			ItemPneuDimensionSelector = await ItemPneuDimensionSelector.GetAsync();
		}

		/// <summary>
		/// The collection is stored first, and then the sorted display list is built from it.
		/// </summary>
		private async Task LoadItemPneuWeightIndexCollection(string width, string profile, string dimension)
		{
			ItemPneuWeightIndexCollection = await ItemPneuPropValueCollection.GetAsync("IndexKg", width, profile, dimension);
			// Sorts by each name's leading digits: names "100", "91" and "95/93" give 100, 91 and
			// 95, so the order is 91, 95, 100. A name without leading digits counts as 0 and sorts
			// first. Value and Name both take the name, and the empty choice is appended at the
			// end.
			ItemPneuWeightIndexList = ItemPneuWeightIndexCollection
				.OrderBy(i => int.TryParse(new string(i.Name.TakeWhile(c => char.IsNumber(c)).ToArray()), out var value) ? value : 0)
				.Select(i => new ItemPneuPropItem(i.Name, i.Name))
				.Union(new[] { ItemPneuPropItem.Empty() })
				.ToArray();
		}

		private async Task LoadItemPneuSpeedIndexCollection(string width, string profile, string dimension)
		{
			ItemPneuSpeedIndexCollection = await ItemPneuPropValueCollection.GetAsync("INDEX", width, profile, dimension);
			// Sorted by the full name. The value is the text inside the last parentheses of the
			// name, or Code when there is none (see GetSpeedIndexShortCode). The empty choice
			// comes last.
			ItemPneuSpeedIndexList = ItemPneuSpeedIndexCollection
				.OrderBy(i => i.Name)
				.Select(i => new ItemPneuPropItem(GetSpeedIndexShortCode(i.Code, i.Name), i.Name))
				.Union(new[] { ItemPneuPropItem.Empty() })
				.ToArray();
		}

		/// <summary>
		/// GetIDCatalogDefaultAsync gives int.MinValue when the branch has no default catalog. In
		/// that case an empty collection is stored instead of querying with that id, and the second
		/// argument 30 is passed unchanged.
		/// </summary>
		private async Task LoadSortimentTree()
		{
			var idCatalog = await ContactBranchInfoDial.GetIDCatalogDefaultAsync(ApplicationContext.User.Identity.IDBranch);

			SortimentTree = idCatalog != int.MinValue
				? await HierarchySelectCollection.GetAsync(idCatalog, 30)
				: HierarchySelectCollection.Empty();
		}

		/// <summary>
		/// Once loaded, the field is non-null even when empty, so a branch without a catalog does
		/// not trigger a reload on every call.
		/// </summary>
		private async Task<HierarchySelectCollection> EnsureSortimentTree()
		{
			if (_sortimentTree == null)
			{
				await LoadSortimentTree();
			}

			return _sortimentTree;
		}

		private void EnsureTreadDepthList()
		{
			if (TreadDepthList == null)
			{
				LoadTreadDepthList();
			}
		}

		/// <summary>
		/// Builds 0.5, 1.5 … 9.5 and 1 … 10 (twenty values with no overlap), sorts them descending
		/// as 10.0, 9.5, 9.0 … 1.0, 0.5, and formats each with one decimal.
		/// </summary>
		private void LoadTreadDepthList()
		{
			TreadDepthList = Enumerable
				.Range(0, 10)
				.Select(i => i + 0.5m)
				.Union(Enumerable.Range(1, 10).Select(i => (decimal)i))
				.OrderByDescending(i => i)
				.Select(i => new DecimalItem { Value = i, DisplayFormat = "N1" })
				.ToArray();
		}

		/// <summary>
		/// When the new model is null, the old IDDoc is kept.
		/// </summary>
		protected override void OnModelChanged(OrderOut oldValue, OrderOut newValue)
		{
			base.OnModelChanged(oldValue, newValue);

			IDDoc = newValue?.IDDoc ?? IDDoc;
			// Handlers replace Model with new objects from server calls, so the selected line is
			// found again by ID in the new model. A selection with no match, or a null model,
			// gives null.
			CurrentOrderOutFlow = CurrentOrderOutFlow != null
				? newValue?.FlowCollection?.FirstOrDefault(i => i.ID == CurrentOrderOutFlow.ID)
				: null;
		}

		/// <summary>
		/// The three change hooks ignore the old and new values and rebuild the text from the
		/// current state of all three properties.
		/// </summary>
		private void OnOrderOutFlowStoreExternalPneuDimensionChanged(string oldValue, string newValue)
		{
			UpdateOrderOutFlowStoreExternalPneuDimension();
		}

		private void OnOrderOutFlowStoreExternalWeightIndexChanged(string oldValue, string newValue)
		{
			UpdateOrderOutFlowStoreExternalPneuDimension();
		}

		private void OnOrderOutFlowStoreExternalSpeedIndexChanged(string oldValue, string newValue)
		{
			UpdateOrderOutFlowStoreExternalPneuDimension();
		}

		/// <summary>
		/// Writes the dimension, a space and the two indexes joined together: dimension "D", weight
		/// "91" and speed "V" give "D 91V". With no indexes, only "D" is written.
		/// </summary>
		private void UpdateOrderOutFlowStoreExternalPneuDimension()
		{
			var flowStoreExternal = CurrentOrderOutFlowStoreExternal;
			var dimension = OrderOutFlowStoreExternalPneuDimension;
			var indexes = $"{OrderOutFlowStoreExternalWeightIndex}{OrderOutFlowStoreExternalSpeedIndex}";

			// Nothing is written when there is no current entry or the dimension is empty, so
			// clearing the dimension leaves the entry's previous text in place.
			if (flowStoreExternal != null && !string.IsNullOrEmpty(dimension))
			{
				flowStoreExternal.PneuDimension = string.IsNullOrEmpty(indexes) ? dimension : $"{dimension} {indexes}";
			}
		}

		/// <summary>
		/// Debounces a search. Each call cancels the previous call's source and waits 500 ms. A
		/// newer call during that wait cancels the delay, and the OperationCanceledException is
		/// swallowed. Empty trimmed text clears the list; otherwise up to 100 results are
		/// requested. It returns false when a newer call superseded this one, and true otherwise,
		/// including after an error was passed to IExceptionHandler.
		/// </summary>
		public async Task<bool> UpdateItemBrandModelListAsync(string searchText)
		{
			// Interlocked.Exchange swaps the sources atomically, so each call cancels exactly the
			// source it replaced.
			var oldCancellationTokenSource = Interlocked.Exchange(ref _itemBrandModelListCancellationTokenSource, new CancellationTokenSource());
			oldCancellationTokenSource.Cancel();
			var token = _itemBrandModelListCancellationTokenSource.Token;

			searchText = searchText?.Trim() ?? string.Empty;
			try
			{
				await Task.Delay(500, token);

				if (!token.IsCancellationRequested)
				{
					if (string.IsNullOrEmpty(searchText))
					{
						ItemBrandModelList = Array.Empty<string>();
					}
					else
					{
						var itemBrandModelList = await ItemBrandModelListCommand
							.ExecuteAsync(searchText, 100);

						// Checked again after the server call, so a slow response for an older
						// search cannot overwrite the list of a newer one.
						if (!token.IsCancellationRequested)
						{
							ItemBrandModelList = itemBrandModelList;
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				ServiceProvider
					.GetService<IExceptionHandler>()
					.HandleException(ex, this);
			}

			return !token.IsCancellationRequested;
		}

		/// <summary>
		/// Loads both index collections in parallel inside a single busy block.
		/// </summary>
		public async Task UpdateItemPneuPropValueCollectionsAsync(string width, string profile, string dimension)
		{
			using (BusyBlock)
			{
				await Task.WhenAll(
					LoadItemPneuWeightIndexCollection(width, profile, dimension),
					LoadItemPneuSpeedIndexCollection(width, profile, dimension));

				// Previous index choices may not exist in the new lists, so both are cleared.
				// Through the setters, this rewrites the current entry's PneuDimension without
				// indexes.
				OrderOutFlowStoreExternalWeightIndex = OrderOutFlowStoreExternalSpeedIndex = string.Empty;
			}
		}

		/// <summary>
		/// Lines can be added only to a valid, editable model, and only when the service picker
		/// view can be shown.
		/// </summary>
		private bool CanAddFlowItemService()
		{
			return !IsBusy && Model?.IsValid == true && !Model.IsReadOnly && CanShowView(_flowItemServiceInfoCriteria);
		}

		/// <summary>
		/// GetIDItemSortiment resolves "SERVICE" to a sortiment id. int.MinValue (an unknown code
		/// or no matching catalog node) makes the command do nothing. The parent and amount are
		/// passed as their MinValue "none" markers, and amounts are added to existing ones.
		/// </summary>
		private async Task AddFlowItemService()
		{
			var sortimentTypeCode = "SERVICE";
			var idItemSortiment = await GetIDItemSortiment(sortimentTypeCode);

			if (idItemSortiment != int.MinValue)
			{
				await AddFlowItemServiceCore(sortimentTypeCode, idItemSortiment, int.MinValue, decimal.MinValue, true);
			}
		}

		/// <summary>
		/// Opens the service picker with the document's ordering type, currency, customer, tax rule
		/// and VAT date. A cancelled or empty pick adds nothing.
		/// </summary>
		private async Task AddFlowItemServiceCore(string sortimentTypeCode, int idItemSortiment, int idParent, decimal amount, bool shouldAddToAmount)
		{
			var view = "FlowItemServiceInfo";
			var parameters = new ParameterMap
			{
				{ "IDItemSortiment", idItemSortiment },
				{ "IDOrderingType", Model.DocBizCond.IDOrderingType },
				{ "IDCurrency", Model.DocBizCond.IDCurrency },
				{ "IDContactCustomer", Model.IDCustomer },
				{ "IDTaxRule", Model.IDTaxRule },
				{ "VATDate", Model.VATDate },
				{ "IDParent", idParent },
				{ "Amount", amount }
			};

			var flowItemServiceInfoList = await ShowView<FlowItemServiceInfo[]>(new ViewCriteria(view, parameters));
			if (flowItemServiceInfoList != null && flowItemServiceInfoList.Length > 0)
			{
				// Each picked service becomes a Supply line with its chosen amount. Add adds to
				// the amount of an existing line, and Replace overwrites it.
				var amountAction = shouldAddToAmount
					? OrderOutFlowAmountAction.Add
					: OrderOutFlowAmountAction.Replace;

				var data = flowItemServiceInfoList
					.Select(i => AddOrderOutFlowData.Get(i.IDItem, int.MinValue, OrderOutFlowItemAction.Supply, i.Amount, amountAction, string.Empty))
					.ToArray();
				await AddOrderOutFlow(data);
			}
		}

		/// <summary>
		/// Empty data makes no call.
		/// </summary>
		private async Task AddOrderOutFlow(AddOrderOutFlowData[] data)
		{
			if (data.Length > 0)
			{
				// The server returns a new model that replaces the current one, and OnModelChanged
				// re-finds the selected line. An invalid result still becomes Model, and its
				// errors are shown to the user.
				Model = await Model.AddOrderOutFlowAsync(data);
				if (!Model.IsValid)
				{
					await ShowModelSaveErrorsMessage();
				}
			}
		}

		private bool CanAddGeneralArticleOrderOutFlow()
		{
			return CanAddGeneralItemOrderOutFlow(GeneralArticleItemCode);
		}

		private bool CanAddGeneralServiceOrderOutFlow()
		{
			return CanAddGeneralItemOrderOutFlow(GeneralServiceItemCode);
		}

		/// <summary>
		/// Requires a valid document whose line collection is not read-only and which accepts this
		/// item code.
		/// </summary>
		private bool CanAddGeneralItemOrderOutFlow(string itemCode)
		{
			var orderOutFlow = Model;

			return !IsBusy
				&& orderOutFlow != null
				&& orderOutFlow.IsValid
				&& !orderOutFlow.FlowCollection.IsReadOnly
				&& orderOutFlow.CanAddGeneralItemOrderOutFlow(itemCode);
		}

		/// <summary>
		/// Both add commands pass false, so the alternate-description dialog opens after the line
		/// is added.
		/// </summary>
		private Task AddGeneralArticleOrderOutFlow()
		{
			return AddGeneralItemOrderOutFlow(GeneralArticleItemCode, false);
		}

		private Task AddGeneralServiceOrderOutFlow()
		{
			return AddGeneralItemOrderOutFlow(GeneralServiceItemCode, false);
		}

		/// <summary>
		/// Adds the line on the server side, then selects the newest main line with this item code,
		/// the one with the highest RowNumber. When the add failed and there is no such line, the
		/// selection stays empty; otherwise its text collection is loaded before the
		/// alternate-description dialog opens on it.
		/// </summary>
		private async Task AddGeneralItemOrderOutFlow(string itemCode, bool skipDescrAltDialog)
		{
			using (BusyBlock)
			{
				Model = await Model.AddGeneralItemOrderOutFlowAsync(itemCode);
			}

			// The lookup below still runs after errors, so a failed add can select an older main
			// line with the same code.
			if (!Model.IsValid)
			{
				await ShowModelSaveErrorsMessage();
			}

			// Ordering by RowNumber and taking the last line picks the highest RowNumber, which is
			// taken as the line just added.
			CurrentOrderOutFlow = Model.FlowCollection
				.Where(i => i.IsMainFlow && i.ItemCode == itemCode)
				.OrderBy(i => i.RowNumber)
				.LastOrDefault();
			if (CurrentOrderOutFlow == null)
			{
				return;
			}

			await CurrentOrderOutFlow.EnsureFlowTextCollectionLoadedAsync();

			if (!skipDescrAltDialog)
			{
				await OpenOrderOutFlowItemDescrAlt();
			}
		}

		/// <summary>
		/// The collection decides per store type whether a new entry may be added, and the edit
		/// view must be showable.
		/// </summary>
		private bool CanAddOrderOutFlowStoreExternal(int idStoreExternalType)
		{
			return !IsBusy
				&& Model?.OrderOutFlowStoreExternalCollection?.CanAddNew(idStoreExternalType) == true
				&& CanShowView(_orderOutFlowStoreExternalEditCriteria);
		}

		/// <summary>
		/// A new entry gets a default season, becomes current, and the dialog state and supporting
		/// lists are prepared in one busy block. The edit view then returns a total count: 3 keeps
		/// this entry and makes 2 copies of it, 1 makes no copies, and 0 deselects the entry and
		/// removes it.
		/// </summary>
		private async Task AddOrderOutFlowStoreExternal(int idStoreExternalType)
		{
			var collection = Model.OrderOutFlowStoreExternalCollection;
			OrderOutFlowStoreExternal currentOrderOutFlowStoreExternal;
			using (BusyBlock)
			{
				currentOrderOutFlowStoreExternal = await collection.AddNewAsync(idStoreExternalType);
				currentOrderOutFlowStoreExternal.IDSeason = GetDefaultIDSeason(idStoreExternalType);
				CurrentOrderOutFlowStoreExternal = currentOrderOutFlowStoreExternal;

				InitializeOrderOutFlowStoreExternal();
				await EnsureItemPneuDimensionSelector();
				EnsureTreadDepthList();
			}

			// The edit view gets this view model itself and works on its selection and index
			// properties, not on separate parameters.
			var view = _orderOutFlowStoreExternalEditCriteria.Code;
			var parameters = new ParameterMap { { "ViewModel", this } };
			var totalCount = await ShowView<int>(new ViewCriteria(view, parameters));

			// The entry already in the collection counts as one, so the number of copies is the
			// total minus one, never negative.
			var copyCount = totalCount > 1 ? totalCount - 1 : 0;
			// Read again after the dialog, which receives this view model and can change the
			// selection. The copies and the article name come from whichever entry is current at
			// this point.
			currentOrderOutFlowStoreExternal = CurrentOrderOutFlowStoreExternal;
			// Joins the non-empty values with a space. Dimension "D 91V" and brand/model "B M"
			// give "D 91V B M"; when only one is set, it stands alone.
			var generalArticleName = string.Join(" ", new[] { currentOrderOutFlowStoreExternal.PneuDimension, currentOrderOutFlowStoreExternal.PneuBrandModel }.Where(i => !string.IsNullOrEmpty(i)));
			// The && chain asks the question only for type 20 with a positive total. The answer is
			// collected before the entry is removed or copied.
			var shouldAddGeneralArticleFlow = totalCount > 0
				&& idStoreExternalType == 20
				&& await MessageSupport.AddMessageAsync(MessageType.Question, string.Format(Properties.Resources.OrderOutViewModel_AddGeneralArticleByFlowStoreExternalConfirmation, generalArticleName), buttons: MessageHandlerType.YesNo) == MessageResult.Yes;

			if (totalCount == 0)
			{
				CurrentOrderOutFlowStoreExternal = null;
				collection.Remove(currentOrderOutFlowStoreExternal);
			}

			if (copyCount > 0)
			{
				using (BusyBlock)
				{
					for (int i = 0; i < copyCount; i++)
					{
						await collection.AddNewAsync(idStoreExternalType, currentOrderOutFlowStoreExternal);
					}
				}
			}

			// Adds a general article without the description dialog, then names the line after the
			// entry and sets its amount to the total. For example, a total of 4 gives an amount of
			// 4.
			if (shouldAddGeneralArticleFlow)
			{
				await AddGeneralItemOrderOutFlow(GeneralArticleItemCode, true);
				if (CurrentOrderOutFlow != null)
				{
					CurrentOrderOutFlow.ItemNameAlt = generalArticleName;
					CurrentOrderOutFlow.Amount = totalCount;
				}
			}
		}

		/// <summary>
		/// The model alone decides whether entries can be built from the existing order lines.
		/// </summary>
		private bool CanAddOrderOutFlowStoreExternalFromFlowOrderOut(int idStoreExternalType)
		{
			return Model?.CanAddOrderOutFlowStoreExternalFromFlowOrderOut(idStoreExternalType) == true
				&& !IsBusy;
		}

		private async Task AddOrderOutFlowStoreExternalFromFlowOrderOut(int idStoreExternalType)
		{
			using (BusyBlock)
			{
				await Model.AddOrderOutFlowStoreExternalFromFlowOrderOutAsync(idStoreExternalType);
			}
		}

		private bool CanCancelSupplierExternalStoreIn(OrderOutFlow orderOutFlow)
		{
			return !IsBusy && orderOutFlow != null && IsSupplierExternal(orderOutFlow.IDStore);
		}

		private async Task CancelSupplierExternalStoreIn(OrderOutFlow orderOutFlow)
		{
			await MessageSupport.AddMessageAsync(MessageType.Information, "TODO");
		}

		/// <summary>
		/// The model decides whether the document can be closed at all; ClosingDoc then adds the
		/// user confirmations.
		/// </summary>
		private bool CanCloseDoc()
		{
			return !IsBusy && Model?.CanClose() == true;
		}

		/// <summary>
		/// When any confirmation is refused, the document is left unchanged.
		/// </summary>
		private async Task CloseDoc()
		{
			if (!await ClosingDoc())
			{
				return;
			}

			// Unsaved changes are saved first.
			if (Model.IsSavable)
			{
				await SaveModelAsync();
			}

			// Closes only when nothing is left to save, so an invalid or failed save keeps the
			// document open.
			if (Model.IsClosable && !Model.IsSavable)
			{
				using (BusyBlock)
				{
					await Model.CloseAsync();
				}
			}
		}

		/// <summary>
		/// Copying is allowed when the collection accepts a new entry of the current entry's type
		/// built from that entry.
		/// </summary>
		private bool CanCopyOrderOutFlowStoreExternal()
		{
			var currentOrderOutFlowStoreExternal = CurrentOrderOutFlowStoreExternal;

			return !IsBusy
				&& currentOrderOutFlowStoreExternal != null
				&& Model?.OrderOutFlowStoreExternalCollection?.CanAddNew(currentOrderOutFlowStoreExternal.IDStoreExternalType, currentOrderOutFlowStoreExternal) == true;
		}

		private async Task CopyOrderOutFlowStoreExternal()
		{
			var currentOrderOutFlowStoreExternal = CurrentOrderOutFlowStoreExternal;
			using (BusyBlock)
			{
				await Model.OrderOutFlowStoreExternalCollection.AddNewAsync(currentOrderOutFlowStoreExternal.IDStoreExternalType, currentOrderOutFlowStoreExternal);
			}
		}

		private bool CanCreatePartnerCustomer()
		{
			return CanChangePartnerCustomer() && CanShowView(_partnerCompanyEditCriteria);
		}

		/// <summary>
		/// Opens the partner company editor with partner type 3010. A returned partner becomes the
		/// document's customer, and the model is then saved if CanSaveModel allows it.
		/// </summary>
		private async Task CreatePartnerCustomer()
		{
			var view = _partnerCompanyEditCriteria.Code;
			var parameters = new ParameterMap { { "IDPartnerType", 3010 } };
			PartnerCompanyEdit partnerCompanyEdit = await ShowView<PartnerCompanyEdit>(new ViewCriteria(view, parameters));
			if (partnerCompanyEdit != null)
			{
				await SetOrderOutDocContactRoleCustomerCore(partnerCompanyEdit.IDContact, partnerCompanyEdit.IDObjectType, partnerCompanyEdit.Name);
			}
		}

		private bool CanCreatePartnerVehicle()
		{
			return !IsBusy && Model != null && Model.CanEditVehicle && CanShowView(_partnerVehicleEditCriteria);
		}

		/// <summary>
		/// Reads the owner from the document's current customer.
		/// </summary>
		private async Task CreatePartnerVehicle()
		{
			var docContactRoleCustomer = Model.DocContactRoleCustomer;
			var idContactOwner = docContactRoleCustomer.IDContact;
			var idContactTypeOwner = docContactRoleCustomer.IDContactObjectType;
			// Among the customer's partners, the first one marked Selected with object type 3010
			// is passed as the owner partner. When there is none, int.MinValue is passed.
			var partnerCollection = await PartnerCollection.GetAsync(idContactOwner, idContactTypeOwner, int.MinValue, int.MinValue, int.MinValue, int.MinValue, false);
			var idPartnerOwner = partnerCollection
				.FirstOrDefault(i => i.Selected && i.IDObjectType == 3010)?.IDPartner ?? int.MinValue;
			var ownerName = docContactRoleCustomer.ContactName;

			var view = "PartnerVehicleEdit";
			var parameters = new ParameterMap
			{
				{ "IDPartnerType", 3200 },
				{ "IDContactOwner", idContactOwner },
				{ "IDContactTypeOwner", idContactTypeOwner },
				{ "IDPartnerOwner", idPartnerOwner },
				{ "OwnerName", ownerName }
			};

			var partnerVehicleEdit = await ShowView<PartnerVehicleEdit>(new ViewCriteria(view, parameters));
			var partnerVehicleLink = partnerVehicleEdit?.PartnerVehicleLink;
			// A cancelled editor returns null and changes nothing. Otherwise the vehicle and its
			// owner link become the document's vehicle, and the owner can become the customer.
			if (partnerVehicleEdit != null)
			{
				await SetOrderOutDocContactRoleVehicleCore(
					partnerVehicleEdit.IDContact,
					partnerVehicleEdit.SPZ,
					partnerVehicleLink.IDContactOwner,
					partnerVehicleLink.IDContactTypeOwner,
					partnerVehicleLink.OwnerName,
					partnerVehicleEdit.KMStateUpdated);
			}
		}

		/// <summary>
		/// Only for a document with no unsaved changes and a line in a supplier-external store
		/// whose B2C state code is "Shipped".
		/// </summary>
		private bool CanCreateSupplierExternalStoreIn(OrderOutFlow orderOutFlow)
		{
			return !IsBusy
				&& Model != null
				&& !Model.IsDirty
				&& orderOutFlow != null
				&& IsSupplierExternal(orderOutFlow.IDStore)
				&& orderOutFlow.B2CFlowStateCode == "Shipped";
		}

		/// <summary>
		/// After the user confirms, the server command returns the line's new state code.
		/// </summary>
		private async Task CreateSupplierExternalStoreIn(OrderOutFlow orderOutFlow)
		{
			var message = await MessageSupport.AddMessageAsync(MessageType.Question, Properties.Resources.OrderOutViewModel_CreateSupplierExternalStoreInConfirmation, buttons: MessageHandlerType.YesNo);
			if (message == MessageResult.Yes)
			{
				using (BusyBlock)
				{
					orderOutFlow.B2CFlowStateCode = await StoreInSupplierExternalCommand.ExecuteAsync(orderOutFlow.ID);
				}
				// Reloads the model from the server so the document shows everything the store-in
				// changed, not only the state code set above.
				await RefreshModelAsync();
				await MessageSupport.AddMessageAsync(MessageType.Information, Properties.Resources.OrderOutViewModel_CreateSupplierExternalStoreInInfo);
			}
		}

		private bool CanDeleteDoc()
		{
			return Model?.CanDeleteDoc() == true && !IsBusy;
		}

		/// <summary>
		/// After confirmation, the document is marked deleted on the model, saved, and then loaded
		/// again with the same IDDoc.
		/// </summary>
		private async Task DeleteDoc()
		{
			var message = await MessageSupport.AddMessageAsync(MessageType.Question, Properties.Resources.OrderOutViewModel_DeleteDocConfirmation, buttons: MessageHandlerType.YesNo);
			if (message == MessageResult.Yes)
			{
				Model.DeleteDoc();
				await SaveModelAsync();
				await LoadModelAsync();
			}
		}

		private bool CanDeleteFlow(OrderOutFlow orderOutFlow)
		{
			return orderOutFlow != null && orderOutFlow.IsFlowDeletable;
		}

		/// <summary>
		/// Asks first and does nothing unless the answer is Yes.
		/// </summary>
		private async Task DeleteFlow(OrderOutFlow orderOutFlow)
		{
			var message = await MessageSupport.AddMessageAsync(MessageType.Question, Properties.Resources.OrderOutViewModel_DeleteFlowConfirmation, buttons: MessageHandlerType.YesNo);
			if (message == MessageResult.Yes)
			{
				orderOutFlow.DeleteFlow();
				// The deleted line is deselected before the save, so no command works on it
				// afterwards.
				CurrentOrderOutFlow = null;
				await SaveModelAsync();
			}
		}

		/// <summary>
		/// The current entry itself decides whether it can be deleted; with no selection, the
		/// command is disabled.
		/// </summary>
		private bool CanDeleteOrderOutFlowStoreExternal()
		{
			return !IsBusy && (CurrentOrderOutFlowStoreExternal?.CanDeleteOrderOutFlowStoreExternal() ?? false);
		}

		private void DeleteOrderOutFlowStoreExternal()
		{
			CurrentOrderOutFlowStoreExternal.DeleteOrderOutFlowStoreExternal();
			CurrentOrderOutFlowStoreExternal = null;
		}

		/// <summary>
		/// When the entry says a discard note is relevant, the note passed as the command argument
		/// must be non-empty.
		/// </summary>
		private bool CanDiscardOrderOutFlowStoreExternal(string note)
		{
			var currentOrderOutFlowStoreExternal = CurrentOrderOutFlowStoreExternal;
			return !IsBusy && currentOrderOutFlowStoreExternal?.CanDiscard() == true && (!currentOrderOutFlowStoreExternal.IsDiscardingNoteRelevant || !string.IsNullOrEmpty(note));
		}

		private async Task DiscardOrderOutFlowStoreExternal(string note)
		{
			// Read before DiscardAsync, so it describes the entry as it was. Only a new entry with
			// no source (IDStoreDescriptorSource int.MinValue) is deselected; any other entry
			// stays selected after the discard.
			var resetCurrent = CurrentOrderOutFlowStoreExternal.IsNew && CurrentOrderOutFlowStoreExternal.IDStoreDescriptorSource == int.MinValue;
			using (BusyBlock)
			{
				await CurrentOrderOutFlowStoreExternal.DiscardAsync(note);
			}

			if (resetCurrent)
			{
				CurrentOrderOutFlowStoreExternal = null;
			}
		}

		/// <summary>
		/// The model must accept an alternate description for the selected line, and the view must
		/// be showable.
		/// </summary>
		private bool CanOpenOrderOutFlowItemDescrAlt()
		{
			var orderOutFlow = Model;

			return orderOutFlow != null
				&& CurrentOrderOutFlow != null
				&& orderOutFlow.CanItemDescrAlt(CurrentOrderOutFlow)
				&& CanShowView(_orderOutFlowItemDescrAlt);
		}

		/// <summary>
		/// The dialog receives the document and the selected line and returns no result.
		/// </summary>
		private async Task OpenOrderOutFlowItemDescrAlt()
		{
			var view = _orderOutFlowItemDescrAlt.Code;
			var parameters = new ParameterMap
			{
				{ "OrderOut", Model },
				{ "OrderOutFlow", CurrentOrderOutFlow }
			};

			await ShowView(new ViewCriteria(view, parameters));
		}

		/// <summary>
		/// Requires a vehicle on the document and a vehicle id set on the external-store
		/// collection.
		/// </summary>
		private bool CanOpenOrderOutFlowStoreExternal()
		{
			var orderOut = Model;

			return !IsBusy
				&& orderOut != null
				&& orderOut.HasDocContactRoleVehicle
				&& orderOut.OrderOutFlowStoreExternalCollection.IDContactVehicle != int.MinValue
				&& CanShowView(_orderOutFlowStoreExternalCriteria);
		}

		/// <summary>
		/// After the external-store view closes, the model is asked whether a discarding order line
		/// must be added or removed. Adding replaces Model with the server's result; removing
		/// happens on the model. Either way the document is then saved.
		/// </summary>
		private async Task OpenOrderOutFlowStoreExternal()
		{
			var result = false;
			var view = _orderOutFlowStoreExternalCriteria.Code;
			var parameters = new ParameterMap { { "ViewModel", this } };
			await ShowView<object>(new ViewCriteria(view, parameters));

			if (Model.CanAddDiscardingOrderOutFlow())
			{
				try
				{
					Model = await Model.AddDiscardingOrderOutFlowAsync();
					result = true;
				}
				catch
				{
					// When adding throws, an error is shown and result stays false, so nothing is
					// saved.
					MessageSupport.ShowError(Properties.Resources.OrderOutViewModel_AddDiscardingOrderOutFlowError);
				}
			}
			else if (Model.CanDeleteDiscardingOrderOutFlow())
			{
				Model.DeleteDiscardingOrderOutFlow();
				result = true;
			}

			if (result)
			{
				await SaveModelAsync();
			}
		}

		/// <summary>
		/// Only a customer that is neither empty nor anonymous and has object type 1001 can be
		/// edited.
		/// </summary>
		private bool CanOpenPartnerCustomerEdit()
		{
			return !IsBusy
				&& Model != null
				&& !IsCustomerEmptyOrAnonymous()
				&& Model.DocContactRoleCustomer.IDContactObjectType == 1001
				&& CanShowView(_partnerCompanyEditCriteria);
		}

		private async Task OpenPartnerCustomerEdit()
		{
			var parameters = new ParameterMap { { "IDContact", Model.DocContactRoleCustomer.IDContact } };
			// The guard already requires object type 1001, so this throw is reached only if the
			// handler is called without passing the guard.
			var view = Model.DocContactRoleCustomer.IDContactObjectType == 1001
				? _partnerCompanyEditCriteria.Code
				: throw new NotSupportedException($"IDObjectType {Model.DocContactRoleCustomer.IDContactObjectType} not supported.");

			await ShowView(new ViewCriteria(view, parameters));
		}

		private bool CanOpenPartnerVehicleEdit()
		{
			return !IsBusy
				&& Model != null
				&& Model.HasDocContactRoleVehicle
				&& CanShowView(_partnerVehicleEditCriteria);
		}

		private async Task OpenPartnerVehicleEdit()
		{
			var view = _partnerVehicleEditCriteria.Code;
			var parameters = new ParameterMap { { "IDContact", Model.DocContactRoleVehicle.IDContact } };
			await ShowView(new ViewCriteria(view, parameters));
		}

		/// <summary>
		/// Requires a vehicle-editable document with a real customer and a showable vehicle picker.
		/// </summary>
		private bool CanOpenPartnerVehicleInfo()
		{
			return !IsBusy && Model != null && Model.CanEditVehicle && !IsCustomerEmptyOrAnonymous() && CanShowView(_partnerVehicleInfoCriteria);
		}

		/// <summary>
		/// Finds the customer's partner through an XML filter, with the id written by XmlConvert.
		/// From that partner's links in both directions, it takes the contacts of link type 3201.
		/// </summary>
		private async Task OpenPartnerVehicleInfo()
		{
			var idContactCustomer = Model.IDCustomer;
			var partnerInfoCollection = await PartnerInfoCollection.GetAsync($"<Contacts><Contact IDContact=\"{XmlConvert.ToString(idContactCustomer)}\" /></Contacts>");
			var idPartner = partnerInfoCollection.FirstOrDefault()?.IDPartner ?? int.MinValue;
			var partnerLinkCollection = idPartner != int.MinValue
				? await PartnerLinkCollection.GetAsync(idPartner, PartnerLinkDirection.Both)
				: null;
			// Null when no partner was found, which leads to the warning below just as an empty
			// list does.
			int[] idContactList = partnerLinkCollection?.Where(i => i.IDPartnerLinkType == 3201).Select(i => i.IDContact).ToArray();

			if (idContactList != null && idContactList.Length > 0)
			{
				// The user picks one vehicle from the list. A cancelled pick returns int.MinValue
				// and leaves the document unchanged.
				var (idContactVehicle, spz) = await GetPartnerVehicleData(idContactList);
				if (idContactVehicle != int.MinValue)
				{
					// No owner data is passed: int.MinValue ids, an empty name and false are
					// handed to the vehicle setter unchanged.
					await SetOrderOutDocContactRoleVehicleCore(idContactVehicle, spz, int.MinValue, int.MinValue, string.Empty, false);
				}
			}
			else
			{
				await MessageSupport.AddMessageAsync(MessageType.Warning, Properties.Resources.OrderOutViewModel_OpenPartnerVehicleInfoWarning);
			}
		}

		/// <summary>
		/// The model decides whether the external-store collection can be reset.
		/// </summary>
		private bool CanResetOrderOutFlowStoreExternalCollection()
		{
			return !IsBusy && (Model?.CanResetOrderOutFlowStoreExternalCollection() ?? false);
		}

		private async Task ResetOrderOutFlowStoreExternalCollection()
		{
			var message = await MessageSupport.AddMessageAsync(MessageType.Question, Properties.Resources.OrderOutViewModel_ResetOrderOutFlowStoreExternalCollectionConfirmation, buttons: MessageHandlerType.YesNo);
			if (message == MessageResult.Yes)
			{
				// Deselects the current entry before the reset, so the selection cannot point at
				// an entry the reset takes away.
				CurrentOrderOutFlowStoreExternal = null;
				Model.ResetOrderOutFlowStoreExternalCollection();
			}
		}

		/// <summary>
		/// int.MinValue checks the entry's plain restore; any other value checks whether it can be
		/// restored to that store type.
		/// </summary>
		private bool CanRestoreOrderOutFlowStoreExternal(int idStoreExternalType)
		{
			var currentOrderOutFlowStoreExternal = CurrentOrderOutFlowStoreExternal;

			return !IsBusy
				&& currentOrderOutFlowStoreExternal != null
				&& (idStoreExternalType == int.MinValue ? currentOrderOutFlowStoreExternal.CanRestore() : currentOrderOutFlowStoreExternal.CanRestore(idStoreExternalType));
		}

		private void RestoreOrderOutFlowStoreExternal(int idStoreExternalType)
		{
			if (idStoreExternalType == int.MinValue)
			{
				CurrentOrderOutFlowStoreExternal.Restore();
			}
			else
			{
				CurrentOrderOutFlowStoreExternal.Restore(idStoreExternalType);
			}
		}

		/// <summary>
		/// A customer can be set only under the CanChangePartnerCustomer rule, with non-null data
		/// and a real contact id.
		/// </summary>
		private bool CanSetOrderOutDocContactRoleCustomer(DocContactRoleCustomerData data)
		{
			return CanChangePartnerCustomer() && data != null && data.IDContact != int.MinValue;
		}

		private async Task SetOrderOutDocContactRoleCustomer(DocContactRoleCustomerData data)
		{
			await SetOrderOutDocContactRoleCustomerCore(data.IDContact, data.IDContactType, data.Name);
		}

		/// <summary>
		/// Sets the customer, then saves only when CanSaveModel allows it; otherwise the change
		/// stays unsaved on the model.
		/// </summary>
		private async Task SetOrderOutDocContactRoleCustomerCore(int idContact, int idContactType, string name)
		{
			using (BusyBlock)
			{
				await Model.SetDocContactRoleCustomerAsync(idContact, idContactType, name);
			}

			if (CanSaveModel())
			{
				await SaveModelAsync();
			}
		}

		/// <summary>
		/// Requires a vehicle-editable document and non-null data with a real contact id.
		/// </summary>
		private bool CanSetOrderOutDocContactRoleVehicle(DocContactRoleVehicleData data)
		{
			return !IsBusy && Model != null && Model.CanEditVehicle && data != null && data.IDContact != int.MinValue;
		}

		private async Task SetOrderOutDocContactRoleVehicle(DocContactRoleVehicleData data)
		{
			await SetOrderOutDocContactRoleVehicleCore(data.IDContact, data.SPZ, data.IDContactOwner, data.IDContactTypeOwner, data.OwnerName, false);
		}

		/// <summary>
		/// Sets the vehicle with the literal 1200 and a false flag. When IsCustomerEmptyOrAnonymous
		/// holds, the owner values also become the customer in the same busy block. Then it saves
		/// if CanSaveModel allows it.
		/// </summary>
		private async Task SetOrderOutDocContactRoleVehicleCore(
			int idContact,
			string spz,
			int idContactOwner,
			int idContactTypeOwner,
			string ownerName,
			bool kmStateUpdated)
		{
			using (BusyBlock)
			{
				await Model.SetDocContactRoleVehicleAsync(idContact, 1200, spz, kmStateUpdated, false);
				// Checked after the vehicle is set, so the owner becomes the customer only while
				// the document has no real customer.
				if (IsCustomerEmptyOrAnonymous())
				{
					await Model.SetDocContactRoleCustomerAsync(idContactOwner, idContactTypeOwner, ownerName);
				}
			}

			if (CanSaveModel())
			{
				await SaveModelAsync();
			}
		}

		/// <summary>
		/// The model decides per line, and the work source view must be showable.
		/// </summary>
		private bool CanSetOrderOutFlowWorkSource(OrderOutFlow orderOutFlow)
		{
			return !IsBusy && (Model?.CanSetOrderOutFlowWorkSource(orderOutFlow) ?? false) && CanShowView(_orderOutFlowWorkSourceCriteria);
		}

		private async Task SetOrderOutFlowWorkSource(OrderOutFlow orderOutFlow)
		{
			// The model builds the view's parameters. The view returns a tuple with a confirmation
			// flag, a string and an id array.
			var orderOutFlowWorkSourceResult = await ShowView<(bool, string, int[])>(new ViewCriteria(_orderOutFlowWorkSourceCriteria.Code, Model.GetOrderOutFlowWorkSourceParams(orderOutFlow)));
			// A cancelled view returns false in the first item, and nothing changes. The selection
			// is applied on the model without saving.
			if (orderOutFlowWorkSourceResult.Item1)
			{
				Model.SetSelectedFlowWorkSource(orderOutFlow, orderOutFlowWorkSourceResult.Item2, orderOutFlowWorkSourceResult.Item3);
			}
		}

		/// <summary>
		/// The current entry decides whether it can be swapped; with no selection, the command is
		/// disabled.
		/// </summary>
		private bool CanSwapOrderOutFlowStoreExternal()
		{
			return !IsBusy && (CurrentOrderOutFlowStoreExternal?.CanSwap() ?? false);
		}

		private async Task SwapOrderOutFlowStoreExternal()
		{
			using (BusyBlock)
			{
				await CurrentOrderOutFlowStoreExternal.SwapAsync();
			}
		}

		private bool CanSwapOrderOutFlowStoreExternalCollection()
		{
			return !IsBusy && (Model?.CanSwapOrderOutFlowStoreExternalCollection() ?? false);
		}

		private async Task SwapOrderOutFlowStoreExternalCollection()
		{
			using (BusyBlock)
			{
				await Model.SwapOrderOutFlowStoreExternalCollectionAsync();
			}
		}

		#endregion methods

		#region methods: public

		/// <summary>
		/// When the model supports the VAT number check, the customer can change only on the day
		/// the document was created, measured with DateTimeSupport.CESTToday. Otherwise the only
		/// requirements are a model and not being busy.
		/// </summary>
		public bool CanChangePartnerCustomer()
		{
			return !IsBusy
				&& Model != null
				&& (Model.CanVATNumCheck() ? Model.CreateTime.Date.Equals(DateTimeSupport.CESTToday) : true);
		}

		/// <summary>
		/// Loads once inside a busy block; later calls return the cached collection without a
		/// server call.
		/// </summary>
		public async Task<ContactLocationStoreAmountCollection> EnsureContactLocationStoreAmountCollection()
		{
			if (ContactLocationStoreAmountCollection == null)
			{
				using (BusyBlock)
				{
					ContactLocationStoreAmountCollection = await ContactLocationStoreAmountCollection.GetAsync();
				}
			}

			return ContactLocationStoreAmountCollection;
		}

		public string FormatWorkSourceDescription(OrderOutFlow orderOutFlow)
		{
			var idFlow = orderOutFlow.ID;
			// Ids of the work sources linked to this line, or an empty array when the model or its
			// collection is missing.
			var idWorkSourceList = Model?.FlowWorkSourceCollection?.Where(i => i.IDFlow == idFlow).Select(i => i.IDWorkSource).ToArray() ?? Array.Empty<int>();
			// Short names keep only uppercase letters, so "Front Axle" becomes "FA". They follow
			// the dial's order, not the order of the ids.
			var shortNames = WorkSourceDial.Where(i => idWorkSourceList.Contains(i.ID)).Select(i => string.Concat(i.Name.Where(s => char.IsUpper(s))));
			// For example, two linked sources named "Front Axle" and "Rear Brake" give "2: FA,
			// RB", and no linked sources give "0".
			return idWorkSourceList.Length > 0 ? string.Concat(idWorkSourceList.Length.ToString("N0"), ": ", string.Join(", ", shortNames)) : "0";
		}

		/// <summary>
		/// These lookups return an empty string when the dial has no entry for the key, so bindings
		/// never receive null.
		/// </summary>
		public string GetB2COrderStateName(string code)
		{
			return B2COrderStateDial.GetEntry("Code", code)?.Name ?? string.Empty;
		}

		/// <summary>
		/// int.MinValue stands for "no location" and returns an empty code without a dial lookup.
		/// </summary>
		public string GetContactLocationCode(int idContactLocation)
		{
			return idContactLocation != int.MinValue ? ContactLocationDial.GetEntry("ID", idContactLocation)?.Code ?? string.Empty : string.Empty;
		}

		/// <summary>
		/// For example, code "A1" with a stored amount of 12 gives "A1 (12)". The code appears
		/// alone when amounts are not loaded or the location has no entry.
		/// </summary>
		public string GetContactLocationCodeAndAmount(int idContactLocation)
		{
			var code = GetContactLocationCode(idContactLocation);
			var contactLocationStoreAmount = idContactLocation == int.MinValue ? null : ContactLocationStoreAmountCollection?.FirstOrDefault(i => i.IDContactLocation == idContactLocation);

			return contactLocationStoreAmount != null ? $"{code} ({contactLocationStoreAmount.Amount.ToString("N0")})" : code;
		}

		public string GetItemDiscTypeName(string code)
		{
			return ItemDiscTypeDial.GetEntry("Code", code)?.Name ?? string.Empty;
		}

		public string GetItemSeasonName(int idSeason)
		{
			return ItemSeasonDial.GetEntry("ID", idSeason)?.Name ?? string.Empty;
		}

		public string GetStoreExternalTypeName(int idStoreExternalType)
		{
			return StoreExternalTypeDial.GetEntry("ID", idStoreExternalType)?.Name ?? string.Empty;
		}

		public string GetStoreTypeName(int idStore)
		{
			return StoreInfoDial.GetEntry("ID", idStore)?.StoreTypeName ?? string.Empty;
		}

		/// <summary>
		/// Only lines that need a work source get a description. Other lines, or a missing model,
		/// give an empty string.
		/// </summary>
		public string GetWorkSourceDescription(OrderOutFlow orderOutFlow)
		{
			return orderOutFlow?.IsFlowWorkSourceRelevant == true && Model != null ? FormatWorkSourceDescription(orderOutFlow) : string.Empty;
		}

		public string GetWorkSourceName(int idWorkSource)
		{
			return WorkSourceDial.GetEntry("ID", idWorkSource)?.Name ?? string.Empty;
		}

		public string GetWorkTypeName(int idWorkType)
		{
			return WorkTypeDial.GetEntry("ID", idWorkType)?.Name ?? string.Empty;
		}

		/// <summary>
		/// Compares the store's type code from the dial. An unknown store gives false.
		/// </summary>
		public bool IsSupplierExternal(int idStore)
		{
			return StoreInfoDial.GetEntry("ID", idStore)?.StoreTypeCode == "SUPPLIEREXTERNAL";
		}

		#endregion methods: public

		#region methods: private

		/// <summary>
		/// Each check runs only when all earlier ones returned true, so the first refusal skips the
		/// remaining prompts. The VAT update comes first and can change document dates on the
		/// server before the other questions are asked.
		/// </summary>
		private async Task<bool> ClosingDoc()
		{
			var result = await PerformVATUpdate();
			result = result ? await CheckZeroPriceFlows() : result;
			result = result ? await CheckFlowWorkSourceRequired() : result;
			result = result ? await CheckOrderOutFlowWithAmountBackorderConfirmRequired() : result;

			return result;
		}

		/// <summary>
		/// The month comes from DateTimeSupport.CESTToday. Type 10 gets "Z" from March to August
		/// and "LL" otherwise, and type 20 the reverse; for example, June with type 20 gives "LL".
		/// Other types leave the code empty.
		/// </summary>
		private int GetDefaultIDSeason(int idStoreExternalType)
		{
			var currentMonth = DateTimeSupport.CESTToday.Month;
			var seasonCode = string.Empty;
			switch (idStoreExternalType)
			{
				case 10:
					seasonCode = currentMonth >= 3 && currentMonth <= 8 ? "Z" : "LL";
					break;
				case 20:
					seasonCode = currentMonth >= 3 && currentMonth <= 8 ? "LL" : "Z";
					break;
				default:
					break;
			}

			return ItemSeasonDial.GetEntry("Code", seasonCode)?.ID ?? int.MinValue;
		}

		/// <summary>
		/// Keeps only the descriptions of Error-severity messages; warnings and information
		/// messages are dropped.
		/// </summary>
		private IEnumerable<string> GetErrors(IDataMessageInfo dataMessageInfo)
		{
			return dataMessageInfo.GetAllMessages().Where(i => i.Severity == RuleSeverity.Error).Select(i => i.Description);
		}

		/// <summary>
		/// In BELSADEX mode the sortiment IDs are fixed per code. Otherwise they are looked up by
		/// full code in the branch catalog tree. "QUICK" resolves only in BELSADEX mode, and an
		/// unknown code returns int.MinValue, which callers treat as "do nothing".
		/// </summary>
		private async Task<int> GetIDItemSortiment(string code)
		{
			if (Settings.BELSADEXMode)
			{
				switch (code)
				{
					case "SERVICE":
						return 30136;
					case "QUICK":
						return 30297;
					case "STOREIN":
						return 29557;
					default:
						return int.MinValue;
				}
			}

			// Outside that mode, the branch catalog tree is loaded on first use and searched
			// below.
			var sortimentTree = await EnsureSortimentTree();
			string sortimentFullCode;
			switch (code)
			{
				case "SERVICE":
					sortimentFullCode = "8S";
					break;
				case "STOREIN":
					sortimentFullCode = "8S05";
					break;
				default:
					sortimentFullCode = string.Empty;
					break;
			}

			// Takes the first node whose FullCode matches exactly. A code without a mapping skips
			// the search and yields int.MinValue.
			var sortiment = string.IsNullOrEmpty(sortimentFullCode) ? null : sortimentTree.FirstOrDefault(i => i.FullCode == sortimentFullCode);
			return sortiment?.ID ?? int.MinValue;
		}

		/// <summary>
		/// Returns int.MinValue and an empty string when the user cancels the picker.
		/// </summary>
		private async Task<(int, string)> GetPartnerVehicleData(int[] idContactList)
		{
			int idContactVehicle = int.MinValue;
			string spz = string.Empty;

			var view = _partnerVehicleInfoCriteria.Code;
			var parameters = new ParameterMap { { "IDContactList", idContactList } };
			var partnerVehicleInfo = await ShowView<PartnerVehicleInfo>(new ViewCriteria(view, parameters));
			if (partnerVehicleInfo != null)
			{
				idContactVehicle = partnerVehicleInfo.IDContact;
				spz = partnerVehicleInfo.SPZ;
			}

			return (idContactVehicle, spz);
		}

		/// <summary>
		/// Uses the last pair of parentheses: name "X (ab)" gives "ab".
		/// </summary>
		private string GetSpeedIndexShortCode(string code, string name)
		{
			var start = name.LastIndexOf('(');
			var end = name.LastIndexOf(')');

			// With no parentheses, a closing parenthesis before the opening one, or empty content
			// such as "()", the method falls back to code.
			return start >= 0 && end > start + 1 ? name.Substring(start + 1, end - start - 1) : code;
		}

		public string GetStateName(int idState)
		{
			return StateDial.GetEntry("ID", idState)?.Name ?? string.Empty;
		}

		/// <summary>
		/// Asks only when the model requires work sources; any answer other than Yes stops closing.
		/// </summary>
		private async Task<bool> CheckFlowWorkSourceRequired()
		{
			if (Model.IsFlowWorkSourceRequired)
			{
				var message = await MessageSupport.AddMessageAsync(MessageType.Question, Properties.Resources.OrderOutViewModel_FlowWorkSourceRequiredConfirmation, buttons: MessageHandlerType.YesNo);
				if (message != MessageResult.Yes)
				{
					return false;
				}
			}

			return true;
		}

		private async Task<bool> CheckOrderOutFlowWithAmountBackorderConfirmRequired()
		{
			if (Model.IsOrderOutFlowWithAmountBackorderConfirmRequired)
			{
				var message = await MessageSupport.AddMessageAsync(MessageType.Question, Properties.Resources.OrderOutViewModel_FlowWithAmountBackorderConfirmation, buttons: MessageHandlerType.YesNo);
				if (message != MessageResult.Yes)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Asks only when some line has a zero price; any answer other than Yes stops closing.
		/// </summary>
		private async Task<bool> CheckZeroPriceFlows()
		{
			if (Model.HasZeroPriceFlows())
			{
				var message = await MessageSupport.AddMessageAsync(MessageType.Question, Properties.Resources.OrderOutViewModel_ZeroPriceFlowsConfirmation, buttons: MessageHandlerType.YesNo);
				if (message != MessageResult.Yes)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The customer counts as empty or anonymous when its contact id is int.MinValue or 4.
		/// </summary>
		private bool IsCustomerEmptyOrAnonymous()
		{
			return Model != null && new[] { int.MinValue, 4 }.Contains(Model.DocContactRoleCustomer.IDContact);
		}

		/// <summary>
		/// Runs only when the VAT date is before today; otherwise closing continues unchanged.
		/// </summary>
		private async Task<bool> PerformVATUpdate()
		{
			var today = DateTimeSupport.CESTToday;
			var orderOut = Model;
			if (orderOut.VATDate.Date < today)
			{
				// null means cancel, which stops closing. false keeps the old date and lets
				// closing continue. true asks the server to move the date.
				bool? updateVAT = null;
				if (orderOut.CanRefuseVATChange)
				{
					var message = await MessageSupport.AddMessageAsync(MessageType.Question, string.Format(Properties.Resources.OrderOutViewModel_VATDateUpdateConfirmation, today), buttons: MessageHandlerType.YesNo);
					switch (message)
					{
						case MessageResult.OK:
						case MessageResult.Yes:
						case MessageResult.Yes2C:
							updateVAT = true;
							break;
						case MessageResult.No:
						case MessageResult.No2C:
							updateVAT = false;
							break;
						case MessageResult.Cancel:
						default:
							break;
					}
				}
				else
				{
					// When the change cannot be refused, only Yes or OK continue. Any other answer
					// leaves updateVAT null and stops closing.
					var message = await MessageSupport.AddMessageAsync(MessageType.Question, Properties.Resources.OrderOutViewModel_VATDateUpdateRequiredConfirmation, buttons: MessageHandlerType.YesNo);
					if (message == MessageResult.Yes || message == MessageResult.OK)
					{
						updateVAT = true;
					}
				}

				if (updateVAT == null)
				{
					return false;
				}

				if (updateVAT.Value)
				{
					var doCanUpdate = false;
					using (BusyBlock)
					{
						doCanUpdate = await DocDateVATCanUpdate.ExecuteAsync(orderOut.IDDoc, today);
					}

					// When the server refuses the date change, a warning is shown and closing
					// stops.
					if (doCanUpdate)
					{
						using (BusyBlock)
						{
							// Date type 10020 is always set to today, and type 10010 is also set
							// for document types 10003, 10011 and 10010. The document's dates are
							// then reloaded so the model shows the new values.
							if (orderOut.IDDocType == 10003 || orderOut.IDDocType == 10011 || orderOut.IDDocType == 10010)
							{
								await DocDateUpdate.ExecuteAsync(orderOut.IDDoc, 10010, today);
							}
							await DocDateUpdate.ExecuteAsync(orderOut.IDDoc, 10020, today);
							await orderOut.LoadDocDateCollectionAsync();
						}
					}
					else
					{
						await MessageSupport.AddMessageAsync(MessageType.Warning, Properties.Resources.OrderOutViewModel_VATDateUpdateWarning);
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The message is the framework's base text, then a blank line and one error description
		/// per line when there are any.
		/// </summary>
		private async Task ShowModelSaveErrorsMessage()
		{
			var errors = GetErrors(Model);
			var text = AvalancheX.Properties.Resources.NoSaveInvalidException
				+ (errors.Any() ? Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, errors) : string.Empty);

			await MessageSupport.AddMessageAsync(MessageType.Warning, text);
		}

		#endregion methods: private

		/// <summary>
		/// Entry for the index pickers: Value is what is stored, and Name is what is shown. Empty()
		/// gives an empty Value with the framework's null-item name and serves as "no selection" in
		/// both lists.
		/// </summary>
		public sealed class ItemPneuPropItem
		{
			public static ItemPneuPropItem Empty()
			{
				return new ItemPneuPropItem(string.Empty, AvalancheX.Properties.Resources.NullValueItemName);
			}

			public ItemPneuPropItem(string value, string name)
			{
				Value = value;
				Name = name;
			}

			public string Value { get; private set; }
			public string Name { get; private set; }
		}
	}
}
