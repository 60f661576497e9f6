using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AvalancheX.Business;
using BRATEREX.Library.Core;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// A row of the work plan: a work source booked for a work from DateTimeFrom till DateTimeTill,
    /// of a simple work requirement (a plan without an order, whose IDDoc is the requirement) or of
    /// a service order's work line (IDFlow), with what the plan shows of its order. It is saved
    /// through the WorkPlanUpdate commands or with its order's flow works.
    /// </summary>
    public sealed class WorkPlan : BusinessBase<WorkPlan>
    {
        private static readonly string[] Columns = ["IDWorkRequirement", "IDWorkType", "IDWorkSource", "WorkCode", "WorkName", "Description", "DateTimeFrom", "DateTimeTill"];

        private (int IDWorkSource, string DocNote, int WorkFlag) _saved = (int.MinValue, string.Empty, 0);

        private WorkPlan()
        {
        }

        internal WorkPlan(int idWorkPlan)
        {
            IDWorkPlan = idWorkPlan;
        }

        public int IDWorkPlan { get; private set; } = int.MinValue;

        public int IDWorkRequirement { get; private set; } = int.MinValue;

        public int IDWorkType { get => Get(int.MinValue); set => Set(value); }

        public int IDWorkSource { get => Get(int.MinValue); set => Set(value); }

        public string WorkCode { get => Get(string.Empty); set => Set(value); }

        public string WorkName { get => Get(string.Empty); set => Set(value); }

        public string Description { get => Get(string.Empty); set => Set(value); }

        public DateTime DateTimeFrom { get => Get(DateTime.MinValue); set => Set(value); }

        public DateTime DateTimeTill { get => Get(DateTime.MinValue); set => Set(value); }

        public int IDDoc { get; set; } = int.MinValue;

        public int IDStateDoc { get; set; } = int.MinValue;

        public int IDFlow { get; set; } = int.MinValue;

        public int IDStateFlow { get; set; } = int.MinValue;

        public int RowNumber { get; set; } = int.MinValue;

        public string DocNumber { get; set; } = string.Empty;

        public string DocNote { get => Get(string.Empty); set => Set(value); }

        public string DocNoteInternal { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the order's flags, whose low bits are its work flag.
        /// </summary>
        public int DocFlag { get => Get(0); set => Set(value); }

        public int WorkFlag { get => DocFlag & WorkFlagSupport.WorkFlagMask; set => DocFlag = WorkFlagSupport.SetWorkFlag(DocFlag, value); }

        public int IDUserCreateDoc { get; set; } = int.MinValue;

        public string DocUserCreateName { get; set; } = string.Empty;

        public DateTime DocCreateTime { get; set; } = DateTime.MinValue;

        public int IDContactCustomer { get => Get(int.MinValue); set => Set(value); }

        public string CustomerName { get => Get(string.Empty); set => Set(value); }

        public int IDContactVehicle { get => Get(int.MinValue); set => Set(value); }

        public string SPZ { get => Get(string.Empty); set => Set(value); }

        /// <summary>
        /// Gets or sets a value indicating whether the vehicle's KM state was updated with it.
        /// </summary>
        public bool DocKMStateUpdated { get => Get(false); set => Set(value); }

        public string VehicleBrandName { get; set; } = string.Empty;

        public string VehicleDriverName { get; set; } = string.Empty;

        public string VehicleDriverPhone { get; set; } = string.Empty;

        public string StoreLocationSummary { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the row is a flow work of the order the plan was opened in.
        /// </summary>
        public bool IsCurrentFlowWorkPlan { get; set; }

        /// <summary>
        /// Gets a value indicating whether the row is a plan without an order: a saved one has no
        /// order line, a new one names no customer or vehicle.
        /// </summary>
        public bool IsSimpleWorkPlan => IDFlow == int.MinValue && (!IsNew || (IDContactCustomer == int.MinValue && IDContactVehicle == int.MinValue && string.IsNullOrEmpty(SPZ + CustomerName)));

        public bool HasIDWorkSourceChanged => IDWorkSource != _saved.IDWorkSource;

        public bool HasDocNoteChanged => DocNote != _saved.DocNote;

        public bool HasWorkFlagChanged => WorkFlag != _saved.WorkFlag;

        public void SetIDWorkPlan(int idWorkPlan)
        {
            IDWorkPlan = idWorkPlan;
        }

        /// <summary>
        /// Takes the row's values as saved.
        /// </summary>
        public void MarkAsSaved()
        {
            MarkOld();
            _saved = (IDWorkSource, DocNote, WorkFlag);
        }

        /// <summary>
        /// Marks a new simple plan saved under its work requirement, the plan's document.
        /// </summary>
        public void MarkAsSaved(int idWorkPlan, int idDoc)
        {
            IDWorkPlan = idWorkPlan;
            IDDoc = IDWorkRequirement = idDoc;
            MarkAsSaved();
        }

        /// <summary>
        /// Marks a new row saved as the flow work of a new order.
        /// </summary>
        public void MarkAsSaved(int idWorkPlan, int idWorkRequirement, int idDoc, int idStateDoc, int idFlow, int idStateFlow, int rowNumber, int idContactCustomer)
        {
            (IDWorkPlan, IDWorkRequirement, IDDoc, IDStateDoc, IDFlow, IDStateFlow, RowNumber, IDContactCustomer) = (idWorkPlan, idWorkRequirement, idDoc, idStateDoc, idFlow, idStateFlow, rowNumber, idContactCustomer);
            MarkAsSaved();
        }

        internal void Delete()
        {
            MarkDeleted();
        }

        /// <summary>
        /// Gets a value indicating whether the args' work source (IDWorkSource) is planned elsewhere
        /// (not IDWorkPlan) at a time overlapping DateTimeFrom-DateTimeTill, among the plans that the
        /// plan list shows; a deleted plan (IDState -1) has none.
        /// </summary>
        internal static Task<bool> HasConflictAsync(object args)
        {
            return Db.FirstAsync<bool>("SELECT COALESCE(@IDState, 0) <> -1 AND EXISTS (SELECT 1 FROM WorkPlan p JOIN WorkRequirement r ON r.IDWorkRequirement = p.IDWorkRequirement"
                + " LEFT JOIN OrderOut o ON o.IDDoc = r.IDDoc WHERE p.IDWorkSource = @IDWorkSource AND p.IDState <> -1 AND r.IDState <> -1 AND COALESCE(o.IDState, 0) <> -1"
                + " AND p.IDWorkPlan IS NOT @IDWorkPlan AND p.DateTimeFrom < @DateTimeTill AND p.DateTimeTill > @DateTimeFrom)", args);
        }

        /// <summary>
        /// Writes the args' plan: a new one (a negative idWorkPlan) or the one of idWorkPlan, whose
        /// state is kept when IDState is int.MinValue; gives back its IDWorkPlan.
        /// </summary>
        internal static async Task<int> WriteAsync(object args, int idWorkPlan)
        {
            if (idWorkPlan < 0)
            {
                return await Db.InsertAsync("INSERT INTO WorkPlan (" + string.Join(", ", Columns) + ", IDState) VALUES (" + string.Join(", ", Columns.Select(i => "@" + i)) + ", COALESCE(@IDState, 0))", args);
            }
            await Db.ExecuteAsync("UPDATE WorkPlan SET " + string.Join(", ", Columns.Select(i => i + " = @" + i)) + ", IDState = COALESCE(@IDState, IDState) WHERE IDWorkPlan = @IDWorkPlan", args);
            return idWorkPlan;
        }

        /// <summary>
        /// A row is not saved by itself but through the WorkPlanUpdate commands or its order.
        /// </summary>
        protected override Task InsertAsync()
        {
            throw new NotSupportedException();
        }

        protected override Task UpdateAsync()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The work plan of days: the planned works of simple work requirements and of open service
    /// orders. It keeps the rows removed from it as deleted.
    /// </summary>
    public sealed class WorkPlanCollection : BusinessListBase<WorkPlan>
    {
        private static int _lastNewID;

        private readonly List<WorkPlan> _deletedList = new List<WorkPlan>();

        public static async Task<WorkPlanCollection> GetAsync(DateTime dateFrom, DateTime dateTill)
        {
            WorkPlanCollection collection = new WorkPlanCollection();
            await collection.FetchAsync(dateFrom, dateTill, null);
            return collection;
        }

        /// <summary>
        /// Adds the plans of the days from dateFrom to dateTill that the list does not hold yet,
        /// after passing them through updateItems when given.
        /// </summary>
        public async Task FetchAsync(DateTime dateFrom, DateTime dateTill, Func<WorkPlan[], WorkPlan[]> updateItems)
        {
            var args = new { From = dateFrom.Date, Till = dateTill.Date.AddDays(1) };
            WorkPlan[] items = (await Db.QueryAsync<WorkPlan>(
                "SELECT p.IDWorkPlan, p.IDWorkRequirement, p.IDWorkType, p.IDWorkSource, p.WorkCode, p.WorkName, p.Description, p.DateTimeFrom, p.DateTimeTill,"
                + " COALESCE(r.IDDoc, r.IDWorkRequirement) AS IDDoc, CASE WHEN r.IDDoc IS NOT NULL THEN r.IDWorkRequirement END AS IDFlow, r.IDState AS IDStateFlow, r.RowNumber,"
                + " o.DocNote, o.IDState AS IDStateDoc, COALESCE(o.IDState, 0) <> 0 AS IsReadOnly, o.DocNumber, o.NoteInternal AS DocNoteInternal, o.Flag AS DocFlag,"
                + " o.IDCustomer AS IDContactCustomer, o.CustomerName, o.IDVehicle AS IDContactVehicle, o.VehicleSPZ AS SPZ, o.KMStateUpdated AS DocKMStateUpdated, o.IDUserCreate AS IDUserCreateDoc,"
                + " u.Name AS DocUserCreateName, o.CreateTime AS DocCreateTime, b.Name AS VehicleBrandName, o.VehicleDriverName, o.VehicleDriverPhone, "
                + OrderOut.StoreLocationSummarySql + " AS StoreLocationSummary FROM WorkPlan p JOIN WorkRequirement r ON r.IDWorkRequirement = p.IDWorkRequirement"
                + " LEFT JOIN OrderOut o ON o.IDDoc = r.IDDoc" + OrderOut.InfoJoins + " WHERE p.IDState <> -1 AND r.IDState <> -1 AND COALESCE(o.IDState, 0) <> -1"
                + " AND p.DateTimeFrom < @Till AND p.DateTimeTill > @From ORDER BY p.DateTimeFrom", args)).ToArray();
            Array.ForEach(items, i => i.MarkAsSaved());
            foreach (WorkPlan item in updateItems?.Invoke(items) ?? items)
            {
                if (!this.Any(i => i.IDWorkPlan == item.IDWorkPlan))
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Adds a new row of the plan; without one (int.MinValue) it takes a temporary negative ID.
        /// </summary>
        public WorkPlan Add(int idWorkPlan)
        {
            WorkPlan item = new WorkPlan(idWorkPlan == int.MinValue ? Interlocked.Decrement(ref _lastNewID) : idWorkPlan);
            Add(item);
            return item;
        }

        /// <summary>
        /// Forgets a deleted row once its deletion is saved.
        /// </summary>
        public void RemoveDeletedItem(WorkPlan workPlan)
        {
            _deletedList.Remove(workPlan);
        }

        public int[] GetDeletedIDWorkPlanList()
        {
            return _deletedList.Select(i => i.IDWorkPlan).ToArray();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Delete();
            _deletedList.Add(this[index]);
            base.RemoveItem(index);
        }
    }

    /// <summary>
    /// A planned work of a service order: the order's work line (its requirement, whose ID is the
    /// line's) with the work plan booking a work source for it. Saved with the order; a plan whose
    /// work source is taken at an overlapping time is not written and has a conflict.
    /// </summary>
    public sealed class FlowWork : BusinessBase<FlowWork>
    {
        private FlowWork()
        {
        }

        internal FlowWork(int idWorkPlan, int rowNumber)
        {
            IDWorkPlan = idWorkPlan;
            RowNumber = rowNumber;
        }

        public int ID { get; private set; } = int.MinValue;

        public int IDWorkRequirement => ID;

        public int IDDoc { get; private set; } = int.MinValue;

        public int RowNumber { get; private set; } = int.MinValue;

        /// <summary>
        /// Gets the state of the work line: 0, -1 deleted.
        /// </summary>
        public int IDState { get; private set; }

        public int IDWorkPlan { get; private set; } = int.MinValue;

        public int IDWorkType { get => Get(int.MinValue); set => Set(value); }

        public int IDWorkSource { get => Get(int.MinValue); set => Set(value); }

        public string WorkCode { get => Get(string.Empty); set => Set(value); }

        public string WorkName { get => Get(string.Empty); set => Set(value); }

        public string Description { get => Get(string.Empty); set => Set(value); }

        public DateTime DateTimeFrom { get => Get(DateTime.MinValue); set => Set(value); }

        public DateTime DateTimeTill { get => Get(DateTime.MinValue); set => Set(value); }

        public bool HasConflict { get; private set; }

        internal static async Task<List<FlowWork>> GetListAsync(int idDoc, bool isReadOnly)
        {
            List<FlowWork> list = await Db.QueryAsync<FlowWork>(
                "SELECT r.IDWorkRequirement AS ID, r.IDDoc, r.RowNumber, r.IDState, p.IDWorkPlan, p.IDWorkType, p.IDWorkSource, p.WorkCode, p.WorkName, p.Description, p.DateTimeFrom, p.DateTimeTill"
                + " FROM WorkRequirement r JOIN WorkPlan p ON p.IDWorkRequirement = r.IDWorkRequirement WHERE r.IDDoc = @idDoc AND r.IDState <> -1 ORDER BY r.RowNumber", new { idDoc });
            list.ForEach(i =>
            {
                i.MarkOld();
                i.IsReadOnly = isReadOnly;
            });
            return list;
        }

        /// <summary>
        /// Takes the work out of the order; saving the order deletes it.
        /// </summary>
        public void DeleteFlow()
        {
            MarkDeleted();
            ((OrderOut)Parent).FlowWorkCollection.Remove(this);
        }

        /// <summary>
        /// Notes whether the work overlaps another plan of its work source.
        /// </summary>
        internal async Task<bool> CheckConflictAsync()
        {
            return HasConflict = await WorkPlan.HasConflictAsync(this);
        }

        protected override async Task InsertAsync()
        {
            IDDoc = ((OrderOut)Parent).IDDoc;
            if (!await CheckConflictAsync())
            {
                ID = await Db.InsertAsync("INSERT INTO WorkRequirement (IDDoc, RowNumber, IDState) VALUES (@IDDoc, @RowNumber, @IDState)", this);
                IDWorkPlan = await WorkPlan.WriteAsync(this, int.MinValue);
            }
        }

        protected override async Task UpdateAsync()
        {
            if (ID == int.MinValue)
            {
                // Not written yet, as its first save met a conflict.
                await InsertAsync();
            }
            else if (!await CheckConflictAsync())
            {
                await WorkPlan.WriteAsync(this, IDWorkPlan);
            }
        }

        protected override Task DeleteAsync()
        {
            return Db.ExecuteAsync("UPDATE WorkRequirement SET IDState = -1 WHERE IDWorkRequirement = @ID; UPDATE WorkPlan SET IDState = -1 WHERE IDWorkRequirement = @ID", this);
        }
    }

    /// <summary>
    /// The planned works of an order.
    /// </summary>
    public sealed class FlowWorkCollection : OrderOutPartCollection<FlowWork>
    {
        internal FlowWorkCollection(OrderOut orderOut, IEnumerable<FlowWork> items)
            : base(orderOut, items)
        {
        }

        public int IDDoc => OrderOut.IDDoc;

        /// <summary>
        /// Gets the order as the type asked for, when it is one.
        /// </summary>
        public bool TryGetParent<T>(out T parent)
        {
            parent = OrderOut is T value ? value : default;
            return OrderOut is T;
        }

        /// <summary>
        /// Adds a new work of the row of the plan as the order's next work line.
        /// </summary>
        public Task<FlowWork> AddAsync(int idWorkPlan)
        {
            FlowWork flowWork = new FlowWork(idWorkPlan, this.Select(i => i.RowNumber).DefaultIfEmpty(0).Max() + 1);
            Add(flowWork);
            return Task.FromResult(flowWork);
        }

        public int[] GetDeletedIDWorkPlanList()
        {
            return DeletedList.Select(i => i.IDWorkPlan).ToArray();
        }

        public bool ContainsDeleted(int idWorkPlan)
        {
            return DeletedList.Any(i => i.IDWorkPlan == idWorkPlan);
        }
    }

    /// <summary>
    /// Writes a work plan of an order's work line, unless its work source is taken at an
    /// overlapping time; state -1 deletes the work, and the order's note is written when asked.
    /// </summary>
    public static class WorkPlanUpdate
    {
        /// <summary>
        /// Gives back the plan's ID, whether it conflicts, and whether the order keeps other works
        /// (or the work is not deleted), so that nobody is asked to delete the order.
        /// </summary>
        public static async Task<(int idWorkPlan, bool hasConflict, bool skipOrderOutDeletion)> ExecuteAsync(int idDoc, int idFlow, int idStateFlow, int rowNumber, int idWorkRequirement, int idWorkPlan,
            int idWorkType, int idWorkSource, string workCode, string workName, string description, DateTime dateTimeFrom, DateTime dateTimeTill, string docNote, bool updateDocNote)
        {
            var args = new
            {
                IDDoc = idDoc, IDFlow = idFlow, IDState = idStateFlow, RowNumber = rowNumber, IDWorkRequirement = idWorkRequirement, IDWorkPlan = idWorkPlan, IDWorkType = idWorkType,
                IDWorkSource = idWorkSource, WorkCode = workCode, WorkName = workName, Description = description, DateTimeFrom = dateTimeFrom, DateTimeTill = dateTimeTill, DocNote = docNote, UpdateDocNote = updateDocNote
            };
            if (await WorkPlan.HasConflictAsync(args))
            {
                return (idWorkPlan, true, true);
            }
            await Db.ExecuteAsync("UPDATE WorkRequirement SET IDState = COALESCE(@IDState, IDState), RowNumber = COALESCE(@RowNumber, RowNumber) WHERE IDWorkRequirement = @IDFlow;"
                + " UPDATE OrderOut SET DocNote = CASE WHEN @UpdateDocNote THEN @DocNote ELSE DocNote END WHERE IDDoc = @IDDoc", args);
            idWorkPlan = await WorkPlan.WriteAsync(args, idWorkPlan);
            return (idWorkPlan, false, await Db.FirstAsync<bool>("SELECT @IDState IS NOT -1 OR EXISTS (SELECT 1 FROM WorkRequirement WHERE IDDoc = @IDDoc AND IDState <> -1)", args));
        }
    }

    public static class WorkPlanFlagUpdate
    {
        /// <summary>
        /// Sets the order's work flag, keeping its other flags.
        /// </summary>
        public static Task ExecuteAsync(int idDoc, int flag)
        {
            return Db.ExecuteAsync("UPDATE OrderOut SET Flag = (Flag & ~@Mask) | (@flag & @Mask) WHERE IDDoc = @idDoc", new { idDoc, flag, Mask = WorkFlagSupport.WorkFlagMask });
        }
    }
}
