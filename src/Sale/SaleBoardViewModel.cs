/*
 * Builds and exposes the sale board model for a view, using five code lists (dials) held in
 * DialContainer. GetRequiredDialCodes names the same five codes that the dial properties and
 * LoadModelCore look up. LoadModelCore fetches the board, picks webshop IDs and sets three
 * statistics ranges to the year so far. The lookup methods turn IDs or codes into display text
 * through those dials.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Interfaces;
using AvalancheX.Components;
using AvalancheX.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.BELSADEX.Sale;

namespace VELVITO.ViewModels.BELSADEX.Sale
{
    public sealed class SaleBoardViewModel : ViewModelBase<VELVITO.Library.BELSADEX.Sale.SaleBoard>
    {
        /// <summary>
        /// Each read looks the dial up again and casts it, so a dial of a different type under this
        /// code throws on access.
        /// </summary>
        public Dial B2COrderStateDial => (Dial)DialContainer.GetDial("B2COrderStateDialX");

        public ContactWebShopSettingDial ContactWebShopSettingDial =>
            (ContactWebShopSettingDial)DialContainer.GetDial("ContactWebShopSettingDialX");

        public CurrencyDial CurrencyDial => (CurrencyDial)DialContainer.GetDial("CurrencyX");
        public ObjectType ObjectTypeDial => (ObjectType)DialContainer.GetDial("ObjectTypeX");

        public Dial OrderOutWorkFlagFullDial => (Dial)DialContainer.GetDial("OrderOutWorkFlagFullDialX");

        public SaleBoardViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
        }

        /// <summary>
        /// The list matches the codes used by the properties and LoadModelCore, each code once.
        /// </summary>
        protected override string[] GetRequiredDialCodes()
        {
            return new string[]
            {
                "B2COrderStateDialX",
                "ContactWebShopSettingDialX",
                "CurrencyX",
                "ObjectTypeX",
                "OrderOutWorkFlagFullDialX"
            };
        }

        protected override Task LoadModelCore()
        {
            SaleBoard model = SaleBoard.Get();

            DateTime today = DateTimeSupport.CESTToday;

            DateTime firstDayOfYear = new DateTime(today.Year, 1, 1);

            var contactWebShopSettingDial = (ContactWebShopSettingDial)DialContainer.GetDial("ContactWebShopSettingDialX");
            // The totals use only the first webshop code; when that entry is absent the ID becomes
            // int.MinValue rather than null.
            model.IDWebShopOrderOutFlowOpenedTotals =
                contactWebShopSettingDial.GetEntry("Code", "tyreto.cz")?.ID ?? int.MinValue;

            ContactWebShopSettingEntry[] entries = new ContactWebShopSettingEntry[]
            {
                contactWebShopSettingDial.GetEntry("Code", "tyreto.cz"),
                contactWebShopSettingDial.GetEntry("Code", "tyreservice.eu")
            };

            // Missing entries are dropped, so the array holds zero, one or two IDs and no null
            // placeholders.
            model.IDWebShopListOrderOutFlowOpened = entries.Where(i => i != null).Select(i => i.ID).ToArray();

            // All three ranges run from January 1 of today's year through today, so a day in March
            // covers January 1 to that day.
            model.SetMechanicOrdersTotalsDateRange(firstDayOfYear, today);
            model.SetOrderOutOutputDateRange(firstDayOfYear, today);
            model.SetSaleStatisticsDateRange(firstDayOfYear, today);

            Model = model;
            return base.LoadModelCore();
        }

        /// <summary>
        /// Each lookup here and below returns an empty string, never null, when no entry matches.
        /// </summary>
        public string GetB2COrderStateName(string code)
        {
            return B2COrderStateDial.GetEntry("Code", code)?.Name ?? string.Empty;
        }

        public string GetCurrencySymbol(int idCurrency)
        {
            return CurrencyDial.GetEntry("ID", idCurrency)?.SG ?? string.Empty;
        }

        public string GetObjectTypeName(int idObjectType)
        {
            return ObjectTypeDial.GetEntry("ID", idObjectType)?.Name ?? string.Empty;
        }

        public string GetWorkFlagCode(int idWorkFlag)
        {
            return OrderOutWorkFlagFullDial.GetEntry("ID", idWorkFlag)?.Code ?? string.Empty;
        }

        public string GetWorkFlagName(int idWorkFlag)
        {
            return OrderOutWorkFlagFullDial.GetEntry("ID", idWorkFlag)?.Name ?? string.Empty;
        }
    }
}
