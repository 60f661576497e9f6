using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AvalancheX.Client;
using VELVITO.Library.Data;

namespace VELVITO.Library.BELSADEX.Sale
{
    /// <summary>
    /// A row of a section of the sale board: how many orders or lines, and their sum without VAT.
    /// </summary>
    public class SaleBoardTotal
    {
        public int Count { get; private set; }

        public decimal Sum { get; private set; }
    }

    public sealed class SaleBoardWorkFlagTotal : SaleBoardTotal
    {
        public int IDWorkFlag { get; private set; } = int.MinValue;
    }

    public sealed class SaleBoardObjectTypeTotal : SaleBoardTotal
    {
        public int IDObjectType { get; private set; } = int.MinValue;
    }

    public sealed class SaleBoardCurrencyTotal : SaleBoardTotal
    {
        public int IDCurrency { get; private set; } = int.MinValue;
    }

    public sealed class SaleBoardB2CStateTotal : SaleBoardTotal
    {
        public string B2CFlowStateCode { get; private set; } = string.Empty;
    }

    /// <summary>
    /// A section of the sale board: its rows, loaded from the database by Load, whose task it keeps.
    /// </summary>
    public sealed class SaleBoardSection<T> : ObservableBase
    {
        private List<T> _rows = [];

        public List<T> Rows { get => _rows; private set => SetProperty(ref _rows, value); }

        public Task LoadTask { get; private set; } = Task.CompletedTask;

        internal void Load(string sql, object args)
        {
            LoadTask = LoadAsync(sql, args);
        }

        private async Task LoadAsync(string sql, object args)
        {
            Rows = await Db.QueryAsync<T>(sql, args);
        }
    }

    /// <summary>
    /// The sale board of the signed-in owner: the orders of date ranges (open orders by work flag,
    /// closed ones by object type and by currency) and the open orders' lines of web shops by B2C state.
    /// </summary>
    public sealed class SaleBoard
    {
        private int _idWebShopOrderOutFlowOpenedTotals = int.MinValue;

        private int[] _idWebShopListOrderOutFlowOpened = [];

        public int IDOwner { get; private set; }

        public SaleBoardSection<SaleBoardWorkFlagTotal> MechanicOrdersTotals { get; } = new SaleBoardSection<SaleBoardWorkFlagTotal>();

        public SaleBoardSection<SaleBoardObjectTypeTotal> OrderOutOutput { get; } = new SaleBoardSection<SaleBoardObjectTypeTotal>();

        public SaleBoardSection<SaleBoardCurrencyTotal> SaleStatistics { get; } = new SaleBoardSection<SaleBoardCurrencyTotal>();

        public SaleBoardSection<SaleBoardB2CStateTotal> WebShopOrderOutFlowOpenedTotals { get; } = new SaleBoardSection<SaleBoardB2CStateTotal>();

        public SaleBoardSection<SaleBoardB2CStateTotal> WebShopListOrderOutFlowOpened { get; } = new SaleBoardSection<SaleBoardB2CStateTotal>();

        /// <summary>
        /// Gets or sets the web shop whose open lines are totalled; setting it loads them.
        /// </summary>
        public int IDWebShopOrderOutFlowOpenedTotals
        {
            get => _idWebShopOrderOutFlowOpenedTotals;
            set => LoadWebShop(WebShopOrderOutFlowOpenedTotals, [_idWebShopOrderOutFlowOpenedTotals = value]);
        }

        /// <summary>
        /// Gets or sets the web shops whose open lines are listed; setting them loads them.
        /// </summary>
        public int[] IDWebShopListOrderOutFlowOpened
        {
            get => _idWebShopListOrderOutFlowOpened;
            set => LoadWebShop(WebShopListOrderOutFlowOpened, _idWebShopListOrderOutFlowOpened = value);
        }

        public static SaleBoard Get()
        {
            return new SaleBoard { IDOwner = ApplicationContext.User.Identity.IDOwner };
        }

        public void SetMechanicOrdersTotalsDateRange(DateTime from, DateTime to)
        {
            LoadOrders(MechanicOrdersTotals, from, to, "IDWorkFlag", 0);
        }

        public void SetOrderOutOutputDateRange(DateTime from, DateTime to)
        {
            LoadOrders(OrderOutOutput, from, to, "IDObjectType", 10);
        }

        public void SetSaleStatisticsDateRange(DateTime from, DateTime to)
        {
            LoadOrders(SaleStatistics, from, to, "IDCurrency", 10);
        }

        /// <summary>
        /// Loads the count and sum of the owner's orders of the state dated within the range (whole
        /// days), by the column.
        /// </summary>
        private void LoadOrders<T>(SaleBoardSection<T> section, DateTime from, DateTime to, string column, int idState)
        {
            section.Load($"SELECT {column}, COUNT(*) AS Count, SUM(Total) AS Sum FROM DocInfo WHERE IDOwner = @IDOwner AND IDState = @idState"
                + $" AND date(DocDate) BETWEEN date(@from) AND date(@to) GROUP BY {column} ORDER BY {column}", new { IDOwner, idState, from, to });
        }

        private void LoadWebShop(SaleBoardSection<SaleBoardB2CStateTotal> section, int[] idWebShops)
        {
            section.Load("SELECT f.B2CFlowStateCode, COUNT(*) AS Count, SUM(f.Amount * f.Price) AS Sum FROM OrderOutFlow f JOIN OrderOut o ON o.IDDoc = f.IDDoc"
                + " WHERE o.IDOwner = @IDOwner AND o.IDState = 0 AND o.IDContactWebShopSetting IN @idWebShops GROUP BY f.B2CFlowStateCode ORDER BY f.B2CFlowStateCode", new { IDOwner, idWebShops });
        }
    }
}
