using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Client;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Validation;
using BRATEREX.Library.Core;
using VELVITO.Library.Contact;
using VELVITO.Library.Data;
using VELVITO.Library.Doc;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// The business conditions of an order: its ordering type and currency.
    /// </summary>
    public sealed record DocBizCond(int IDOrderingType, int IDCurrency);

    /// <summary>
    /// A contact in a role of an order: the customer, or the vehicle (object type 1200).
    /// </summary>
    public sealed record DocContactRole(int IDContact, int IDContactObjectType, string ContactName)
    {
        public string Name => ContactName;
    }

    /// <summary>
    /// The vehicle of an order with its brand and the driver who brought it.
    /// </summary>
    public sealed record OrderOutVehicle(string SPZ, string BrandName, string DriverName, string DriverPhone);

    public sealed record DocUserInfo(string Name);

    /// <summary>
    /// A work source chosen for a line of an order.
    /// </summary>
    public sealed record FlowWorkSource(int IDFlow, int IDWorkSource);

    /// <summary>
    /// A service order (document type 10003) of a branch, stored in table OrderOut: its customer
    /// and vehicle, its lines and the vehicle's tyres kept in the wheel store. State 0 is open,
    /// 10 closed and -1 deleted; only an open order can be changed.
    /// </summary>
    public sealed class OrderOut : BusinessBase<OrderOut>, IObjectFlag
    {
        private static readonly string[] Columns = ["IDDocType", "DocNumber", "IDOwner", "IDBranch", "IDState", "IDUserCreate", "CreateTime", "IDOrderingType", "IDCurrency",
            "IDTaxRule", "IDCustomer", "IDCustomerObjectType", "CustomerName", "IDVehicle", "VehicleSPZ", "KMStateUpdated", "Flag", "DocNote", "NoteInternal"];

        /// <summary>
        /// The joins of an order's (o) creator (u), vehicle (v) and its brand (b).
        /// </summary>
        internal const string InfoJoins = " LEFT JOIN User u ON u.IDUser = o.IDUserCreate LEFT JOIN Contact v ON v.IDContact = o.IDVehicle"
            + " LEFT JOIN Dial b ON b.DialCode = 'VehicleBrandDialX' AND b.ID = v.IDVehicleBrand";

        /// <summary>
        /// The locations of the order's (o) vehicle's tyres kept in the wheel store.
        /// </summary>
        internal const string StoreLocationSummarySql = "(SELECT group_concat(DISTINCT l.Code) FROM StoreExternal s JOIN ContactLocation l ON l.ID = s.IDContactLocation"
            + " WHERE s.IDContactVehicle = o.IDVehicle AND s.IDStoreExternalType = 10 AND s.IsDiscarded = 0)";

        /// <summary>
        /// The general article and the general service, lines whose name the user writes.
        /// </summary>
        private static readonly string[] GeneralItemCodes = ["OSTZB", "OSTSL"];

        /// <summary>
        /// The item of the line that charges the disposal of the discarded tyres.
        /// </summary>
        private const string DiscardingItemCode = "LIKV";

        private bool _isAnonymousCustomerAllowed;

        private OrderOut()
        {
        }

        public int IDDoc { get => Get(int.MinValue); private set => Set(value); }

        public int IDDocType { get => Get(int.MinValue); private set => Set(value); }

        public string DocNumber { get => Get(string.Empty); private set => Set(value); }

        public int IDOwner { get => Get(int.MinValue); private set => Set(value); }

        public int IDBranch { get => Get(int.MinValue); private set => Set(value); }

        public int IDState { get => Get(int.MinValue); private set => Set(value); }

        public int IDUserCreate { get => Get(int.MinValue); private set => Set(value); }

        public DateTime CreateTime { get => Get(DateTime.MinValue); private set => Set(value); }

        public int IDOrderingType { get => Get(int.MinValue); private set => Set(value); }

        public int IDCurrency { get => Get(int.MinValue); private set => Set(value); }

        /// <summary>
        /// Gets the tax rule (TaxTypeX): 1 domestic, 2 EU reverse charge.
        /// </summary>
        public int IDTaxRule { get => Get(int.MinValue); private set => Set(value); }

        public int IDCustomer { get => Get(int.MinValue); private set => Set(value); }

        public int IDCustomerObjectType { get => Get(int.MinValue); private set => Set(value); }

        public string CustomerName { get => Get(string.Empty); private set => Set(value); }

        public string CustomerVATNum { get => Get(string.Empty); private set => Set(value); }

        public int IDVehicle { get => Get(int.MinValue); private set => Set(value); }

        public string VehicleSPZ { get => Get(string.Empty); private set => Set(value); }

        public bool KMStateUpdated { get => Get(false); private set => Set(value); }

        /// <summary>
        /// Gets or sets the order's flags; the low bits are its work flag (WorkFlagSupport).
        /// </summary>
        public int Flag { get => Get(0); set => Set(value); }

        public string DocNote { get => Get(string.Empty); set => Set(value); }

        public string NoteInternal { get => Get(string.Empty); set => Set(value); }

        public string CreateUserName { get; private set; } = string.Empty;

        public string VehicleBrandName { get; private set; } = string.Empty;

        public string VehicleDriverName { get; private set; } = string.Empty;

        public string VehicleDriverPhone { get; private set; } = string.Empty;

        public string StoreFlowStoreLocationSummary { get; private set; } = string.Empty;

        public DocUserInfo CreateUserInfo => new DocUserInfo(CreateUserName);

        public DocContactRole Customer => DocContactRoleCustomer;

        public OrderOutVehicle Vehicle => new OrderOutVehicle(VehicleSPZ, VehicleBrandName, VehicleDriverName, VehicleDriverPhone);

        /// <summary>
        /// Gets the VAT date, the document's date of type 10010.
        /// </summary>
        public DateTime VATDate { get; private set; }

        public DocBizCond DocBizCond => new DocBizCond(IDOrderingType, IDCurrency);

        public DocContactRole DocContactRoleCustomer => new DocContactRole(IDCustomer, IDCustomerObjectType, CustomerName);

        public DocContactRole DocContactRoleVehicle => new DocContactRole(IDVehicle, 1200, VehicleSPZ);

        public OrderOutPartCollection<OrderOutFlow> FlowCollection { get; private set; }

        public OrderOutFlowStoreExternalCollection OrderOutFlowStoreExternalCollection { get; private set; }

        public FlowWorkCollection FlowWorkCollection { get; private set; }

        public IEnumerable<FlowWorkSource> FlowWorkSourceCollection => FlowCollection.SelectMany(f => f.IDWorkSourceList.Select(i => new FlowWorkSource(f.ID, i)));

        public bool HasDocContactRoleVehicle => IDVehicle != int.MinValue;

        public bool CanEditVehicle => !IsReadOnly;

        public bool IsClosable => IDState == 0 && !IsNew && IsValid;

        /// <summary>
        /// Gets a value indicating whether the user may keep a past VAT date: only within the 15
        /// days in which a tax document may still be issued for it.
        /// </summary>
        public bool CanRefuseVATChange => VATDate >= DateTimeSupport.CESTToday.AddDays(-15);

        public bool IsFlowWorkSourceRequired => FlowCollection.Any(i => i.IsFlowWorkSourceRelevant && i.IDWorkSourceList.Length == 0);

        public bool IsOrderOutFlowWithAmountBackorderConfirmRequired => FlowCollection.Any(i => i.AmountBackorder > 0);

        private OrderOutFlow DiscardingFlow => FlowCollection.FirstOrDefault(i => i.ItemCode == DiscardingItemCode);

        /// <summary>
        /// Makes a new open order of the signed-in user, numbered within the branch and year, dated
        /// today, in the home currency (CZK).
        /// </summary>
        public static async Task<OrderOut> NewAsync(int idDocType, int idBranch, int idOwner, int idOrderingType)
        {
            DateTime now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Europe/Prague");
            OrderOut orderOut = new OrderOut
            {
                IDDocType = idDocType, IDBranch = idBranch, IDOwner = idOwner, IDOrderingType = idOrderingType, IDState = 0, DocNumber = await GetDocNumberAsync(idDocType, idBranch, now),
                IDUserCreate = ApplicationContext.User.Identity.IDUser, CreateTime = now, VATDate = now.Date,
                IDCurrency = await Db.FirstAsync<int>("SELECT ID FROM Currency WHERE Code = 'CZK'"),
                CreateUserName = await Db.FirstAsync<string>("SELECT Name FROM User WHERE IDUser = @IDUser", ApplicationContext.User.Identity)
            };
            await orderOut.LoadPartsAsync();
            return orderOut;
        }

        /// <summary>
        /// Makes a new order for the customer (of its own object type unless one is given) and the
        /// vehicle, when one is given.
        /// </summary>
        public static async Task<OrderOut> NewAsync(int idDocType, int idBranch, int idOwner, int idOrderingType, int idContactCustomer, int idContactTypeCustomer, int idContactVehicle)
        {
            OrderOut orderOut = await NewAsync(idDocType, idBranch, idOwner, idOrderingType);
            var args = new { idContactCustomer, idContactVehicle };
            PartnerInfo customer = await Db.FirstAsync<PartnerInfo>("SELECT IDObjectType, Name FROM Contact WHERE IDContact = @idContactCustomer", args);
            await orderOut.SetDocContactRoleCustomerAsync(idContactCustomer, idContactTypeCustomer != int.MinValue ? idContactTypeCustomer : customer.IDObjectType, customer.Name);
            if (idContactVehicle != int.MinValue)
            {
                await orderOut.SetDocContactRoleVehicleAsync(idContactVehicle, 1200, await Db.FirstAsync<string>("SELECT SPZ FROM Contact WHERE IDContact = @idContactVehicle", args), false, false);
            }
            return orderOut;
        }

        public static async Task<OrderOut> GetAsync(int idDoc)
        {
            OrderOut orderOut = await Db.FirstAsync<OrderOut>("SELECT o.*, c.VATNum AS CustomerVATNum, u.Name AS CreateUserName, b.Name AS VehicleBrandName, " + StoreLocationSummarySql
                + " AS StoreFlowStoreLocationSummary FROM OrderOut o LEFT JOIN Contact c ON c.IDContact = o.IDCustomer" + InfoJoins + " WHERE o.IDDoc = @idDoc", new { idDoc });
            await orderOut.LoadPartsAsync();
            orderOut.MarkOld();
            return orderOut;
        }

        /// <summary>
        /// Gets the broken rules: an order needs a customer (a new one the anonymous customer 4
        /// only when allowed), and every line a positive amount.
        /// </summary>
        public override IEnumerable<IDataMessage> GetAllMessages()
        {
            if (IDCustomer == int.MinValue || (IsNew && IDCustomer == 4 && !_isAnonymousCustomerAllowed))
            {
                yield return new DataMessage(RuleSeverity.Error, "The order has no customer.");
            }
            if (FlowCollection.Any(i => i.Amount <= 0))
            {
                yield return new DataMessage(RuleSeverity.Error, "Every line needs a positive amount.");
            }
        }

        /// <summary>
        /// Lets the new order go to the anonymous customer (4), as for a vehicle known only by its plate.
        /// </summary>
        public void AllowAnonymousCustomer()
        {
            _isAnonymousCustomerAllowed = true;
        }

        public void SetKMUpdated(bool kmStateUpdated)
        {
            KMStateUpdated = kmStateUpdated;
        }

        /// <summary>
        /// Reads the document's dates again.
        /// </summary>
        public async Task LoadDocDateCollectionAsync()
        {
            VATDate = await Db.FirstAsync<DateTime?>("SELECT Date FROM DocDate WHERE IDDoc = @IDDoc AND IDDocDateType = 10010", this) ?? VATDate;
        }

        /// <summary>
        /// Sets the customer with its VAT number; one with a VAT number of another EU country buys
        /// under the reverse charge.
        /// </summary>
        public async Task SetDocContactRoleCustomerAsync(int idContact, int idContactType, string name)
        {
            var args = new { idContact };
            IDCustomer = idContact;
            IDCustomerObjectType = idContactType;
            CustomerName = name ?? string.Empty;
            CustomerVATNum = await Db.FirstAsync<string>("SELECT VATNum FROM Contact WHERE IDContact = @idContact", args) ?? string.Empty;
            IDTaxRule = idContact == int.MinValue ? int.MinValue : await Db.FirstAsync<int>(
                "SELECT CASE WHEN n.EU = 1 AND c.IDCountry <> 203 AND COALESCE(c.VATNum, '') <> '' THEN 2 ELSE 1 END FROM Contact c LEFT JOIN Country n ON n.ID = c.IDCountry WHERE c.IDContact = @idContact", args);
        }

        /// <summary>
        /// Sets the vehicle (a contact of object type 1200); another vehicle brings its own tyres of
        /// the wheel store. The caller sets the owner as customer itself, so setOwnerAsCustomer is
        /// always false and nothing here reads it.
        /// </summary>
        public async Task SetDocContactRoleVehicleAsync(int idContact, int idContactObjectType, string spz, bool kmStateUpdated, bool setOwnerAsCustomer)
        {
            if (idContactObjectType != 1200)
            {
                throw new ArgumentOutOfRangeException(nameof(idContactObjectType));
            }
            bool isOtherVehicle = idContact != IDVehicle;
            IDVehicle = idContact;
            VehicleSPZ = spz ?? string.Empty;
            KMStateUpdated = kmStateUpdated;
            if (isOtherVehicle)
            {
                await LoadOrderOutFlowStoreExternalCollectionAsync();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the customer's VAT number is to be checked: the customer
        /// is a company (1001) with a VAT number.
        /// </summary>
        public bool CanVATNumCheck()
        {
            return IDCustomerObjectType == 1001 && !string.IsNullOrEmpty(CustomerVATNum);
        }

        /// <summary>
        /// Adds the items: each to the line of the same item (Add adds the amount, Replace sets it)
        /// or as a new line; then saves the order when it is valid.
        /// </summary>
        public async Task<OrderOut> AddOrderOutFlowAsync(AddOrderOutFlowData[] data)
        {
            foreach (AddOrderOutFlowData item in data)
            {
                OrderOutFlow flow = FlowCollection.FirstOrDefault(i => i.IDItem == item.IDItem && i.IDFlowMain == item.IDFlowMain)
                    ?? await AddNewFlowAsync(item.IDItem, item.IDFlowMain, item.ItemAction, item.ItemNameAlt);
                flow.Amount = item.AmountAction == OrderOutFlowAmountAction.Add ? flow.Amount + item.Amount : item.Amount;
            }
            return IsSavable ? await SaveAsync() : this;
        }

        public bool CanAddGeneralItemOrderOutFlow(string itemCode)
        {
            return !IsReadOnly && GeneralItemCodes.Contains(itemCode);
        }

        /// <summary>
        /// Adds a new line of one piece of the general item; then saves the order when it is valid.
        /// </summary>
        public async Task<OrderOut> AddGeneralItemOrderOutFlowAsync(string itemCode)
        {
            (await AddNewFlowAsync(await GetIDItemAsync(itemCode), int.MinValue, OrderOutFlowItemAction.Supply, string.Empty)).Amount = 1;
            return IsSavable ? await SaveAsync() : this;
        }

        public bool CanItemDescrAlt(OrderOutFlow orderOutFlow)
        {
            return !IsReadOnly && GeneralItemCodes.Contains(orderOutFlow.ItemCode);
        }

        public bool CanSetOrderOutFlowWorkSource(OrderOutFlow orderOutFlow)
        {
            return !IsReadOnly && orderOutFlow?.IsFlowWorkSourceRelevant == true;
        }

        /// <summary>
        /// Gets the parameters of the work source view: the line, its work sources and note.
        /// </summary>
        public ParameterMap GetOrderOutFlowWorkSourceParams(OrderOutFlow orderOutFlow)
        {
            return new ParameterMap { { "IDFlow", orderOutFlow.ID }, { "IDWorkSourceList", orderOutFlow.IDWorkSourceList }, { "WorkSourceNote", orderOutFlow.WorkSourceNote } };
        }

        public void SetSelectedFlowWorkSource(OrderOutFlow orderOutFlow, string note, int[] idWorkSourceList)
        {
            orderOutFlow.WorkSourceNote = note ?? string.Empty;
            orderOutFlow.IDWorkSourceList = idWorkSourceList ?? [];
        }

        public bool HasZeroPriceFlows()
        {
            return FlowCollection.Any(i => i.Price == 0);
        }

        public bool CanAddOrderOutFlowStoreExternalFromFlowOrderOut(int idStoreExternalType)
        {
            return OrderOutFlowStoreExternalCollection.CanAddNew(idStoreExternalType) && FlowCollection.Any(i => i.PneuDimension != string.Empty);
        }

        /// <summary>
        /// Adds a tyre of the type for each piece of the order's tyre lines.
        /// </summary>
        public async Task AddOrderOutFlowStoreExternalFromFlowOrderOutAsync(int idStoreExternalType)
        {
            foreach (OrderOutFlow flow in FlowCollection.Where(i => i.PneuDimension != string.Empty).ToList())
            {
                for (int i = 0; i < flow.Amount; i++)
                {
                    (await OrderOutFlowStoreExternalCollection.AddNewAsync(idStoreExternalType)).SetPneu(flow.PneuDimension, flow.PneuBrandModel);
                }
            }
        }

        public bool CanSwapOrderOutFlowStoreExternalCollection()
        {
            return OrderOutFlowStoreExternalCollection.Any(i => i.CanSwap());
        }

        public async Task SwapOrderOutFlowStoreExternalCollectionAsync()
        {
            foreach (OrderOutFlowStoreExternal item in OrderOutFlowStoreExternalCollection.Where(i => i.CanSwap()).ToList())
            {
                await item.SwapAsync();
            }
        }

        public bool CanResetOrderOutFlowStoreExternalCollection()
        {
            return !IsReadOnly && OrderOutFlowStoreExternalCollection.Any(i => i.CanDeleteOrderOutFlowStoreExternal());
        }

        /// <summary>
        /// Takes all the vehicle's tyres that this order may delete out of the wheel store (the
        /// customer takes them away).
        /// </summary>
        public void ResetOrderOutFlowStoreExternalCollection()
        {
            foreach (OrderOutFlowStoreExternal item in OrderOutFlowStoreExternalCollection.Where(i => i.CanDeleteOrderOutFlowStoreExternal()).ToList())
            {
                item.DeleteOrderOutFlowStoreExternal();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the disposal line is missing for tyres discarded here.
        /// </summary>
        public bool CanAddDiscardingOrderOutFlow()
        {
            return !IsReadOnly && DiscardingFlow == null && OrderOutFlowStoreExternalCollection.Any(i => i.IsDiscarded);
        }

        /// <summary>
        /// Adds the disposal line, one piece for each discarded tyre.
        /// </summary>
        public async Task<OrderOut> AddDiscardingOrderOutFlowAsync()
        {
            (await AddNewFlowAsync(await GetIDItemAsync(DiscardingItemCode), int.MinValue, OrderOutFlowItemAction.Supply, string.Empty)).Amount
                = OrderOutFlowStoreExternalCollection.Count(i => i.IsDiscarded);
            return this;
        }

        public bool CanDeleteDiscardingOrderOutFlow()
        {
            return !IsReadOnly && DiscardingFlow != null && !OrderOutFlowStoreExternalCollection.Any(i => i.IsDiscarded);
        }

        public void DeleteDiscardingOrderOutFlow()
        {
            DiscardingFlow.DeleteFlow();
        }

        public bool CanClose()
        {
            return IDState == 0 && FlowCollection.Count > 0;
        }

        public async Task CloseAsync()
        {
            await Db.ExecuteAsync("UPDATE OrderOut SET IDState = 10 WHERE IDDoc = @IDDoc", this);
            IDState = 10;
            IsReadOnly = FlowCollection.IsReadOnly = OrderOutFlowStoreExternalCollection.IsReadOnly = true;
            MarkOld();
        }

        public bool CanDeleteDoc()
        {
            return !IsNew && IDState == 0;
        }

        /// <summary>
        /// Marks the order deleted; saving it sets its state to -1.
        /// </summary>
        public void DeleteDoc()
        {
            MarkDeleted();
        }

        protected override async Task InsertAsync()
        {
            // A new work that overlaps another plan of its work source keeps the whole order unsaved.
            foreach (FlowWork flowWork in FlowWorkCollection)
            {
                if (await flowWork.CheckConflictAsync())
                {
                    return;
                }
            }
            DocNumber = await GetDocNumberAsync(IDDocType, IDBranch, CreateTime);
            IDDoc = await Db.InsertAsync("INSERT INTO OrderOut (" + string.Join(", ", Columns) + ") VALUES (" + string.Join(", ", Columns.Select(i => "@" + i)) + ")", this);
            await DocDateUpdate.ExecuteAsync(IDDoc, 10010, VATDate);
            await DocDateUpdate.ExecuteAsync(IDDoc, 10020, VATDate);
            await FlowCollection.SaveAsync();
            await FlowWorkCollection.SaveAsync();
            await OrderOutFlowStoreExternalCollection.SaveAsync();
        }

        protected override async Task UpdateAsync()
        {
            await Db.ExecuteAsync("UPDATE OrderOut SET " + string.Join(", ", Columns.Select(i => i + " = @" + i)) + " WHERE IDDoc = @IDDoc", this);
            await FlowCollection.SaveAsync();
            await FlowWorkCollection.SaveAsync();
            await OrderOutFlowStoreExternalCollection.SaveAsync();
        }

        /// <summary>
        /// Sets the order's state to -1; the tyres that it took in leave the store.
        /// </summary>
        protected override Task DeleteAsync()
        {
            return Db.ExecuteAsync("UPDATE OrderOut SET IDState = -1 WHERE IDDoc = @IDDoc; DELETE FROM StoreExternal WHERE IDDoc = @IDDoc", this);
        }

        /// <summary>
        /// Gets the next number of the branch's orders of the type in the year of createTime.
        /// </summary>
        private static async Task<string> GetDocNumberAsync(int idDocType, int idBranch, DateTime createTime)
        {
            var args = new { idDocType, idBranch, Year = createTime.Year.ToString() };
            int number = await Db.FirstAsync<int>("SELECT COUNT(*) + 1 FROM OrderOut WHERE IDDocType = @idDocType AND IDBranch = @idBranch AND strftime('%Y', CreateTime) = @Year", args);
            return $"SO{createTime.Year}{number:D5}";
        }

        private static Task<int> GetIDItemAsync(string itemCode)
        {
            return Db.FirstAsync<int>("SELECT IDItem FROM Item WHERE ItemCode = @itemCode", new { itemCode });
        }

        private async Task<OrderOutFlow> AddNewFlowAsync(int idItem, int idFlowMain, OrderOutFlowItemAction itemAction, string itemNameAlt)
        {
            int rowNumber = FlowCollection.Select(i => i.RowNumber).DefaultIfEmpty(0).Max() + 1;
            OrderOutFlow flow = await OrderOutFlow.NewAsync(idItem, IDCurrency, itemAction, rowNumber, idFlowMain, itemNameAlt);
            FlowCollection.Add(flow);
            return flow;
        }

        private async Task LoadPartsAsync()
        {
            IsReadOnly = IDState != 0;
            await LoadDocDateCollectionAsync();
            FlowCollection = Attach(new OrderOutPartCollection<OrderOutFlow>(this, await OrderOutFlow.GetListAsync(IDDoc)));
            FlowWorkCollection = Attach(new FlowWorkCollection(this, await FlowWork.GetListAsync(IDDoc, IsReadOnly)));
            await LoadOrderOutFlowStoreExternalCollectionAsync();
        }

        private async Task LoadOrderOutFlowStoreExternalCollectionAsync()
        {
            OrderOutFlowStoreExternalCollection = Attach(new OrderOutFlowStoreExternalCollection(this, await OrderOutFlowStoreExternal.GetListAsync(IDVehicle, IDDoc)));
        }

        /// <summary>
        /// Takes the changes of the part list, its items and its count, as changes of the order.
        /// </summary>
        private T Attach<T>(T collection)
            where T : INotifyChildChanged, INotifyCollectionChanged
        {
            collection.ChildChanged += OnChildChanged;
            collection.CollectionChanged += (sender, e) => OnChildChanged(sender, new ChildChangedEventArgs(new PropertyChangedEventArgs("Count")));
            return collection;
        }
    }
}
