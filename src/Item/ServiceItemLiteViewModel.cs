/*
 * Lists all service items and opens an edit view for the selected one. OnModelChanged reselects
 * the item with the same ID after each reload. The edit command loads the item's dependent data in
 * parallel inside a busy block. It then passes that same instance to the "ServiceItemLiteEdit"
 * view under the "ServiceItemLite" key, which ServiceItemLiteEditViewModel reads as its Model.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.BELSADEX.Item;
using VELVITO.Library.Item;

namespace VELVITO.ViewModels.BELSADEX.Item
{
    public sealed class ServiceItemLiteViewModel : ViewModelBase<ServiceItemLiteCollection>
    {
        /// <summary>
        /// The same criteria serve both the CanShowView check and the code of the view that is
        /// opened.
        /// </summary>
        private ViewCriteria _serviceItemLiteEditCriteria = new("ServiceItemLiteEdit");

        private ServiceItemLite _currentServiceItemLite;

        public UnitDial UnitDial => (UnitDial)DialContainer.GetDial("UnitX");

        public ServiceItemLite CurrentServiceItemLite
        {
            get { return _currentServiceItemLite; }
            set { SetProperty(ref _currentServiceItemLite, value); }
        }

        public AsyncCommand OpenServiceItemLiteEditCommand { get; private set; }

        public ServiceItemLiteViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
            OpenServiceItemLiteEditCommand = new AsyncCommand(OpenServiceItemLiteEdit, CanOpenServiceItemLiteEdit, string.Empty, CommandManager);
        }

        protected override string[] GetRequiredDialCodes()
        {
            return ["UnitX"];
        }

        protected override async Task LoadModelCore()
        {
            Model = await ServiceItemLiteCollection.GetAsync();
        }

        protected override void OnModelChanged(ServiceItemLiteCollection oldValue, ServiceItemLiteCollection newValue)
        {
            base.OnModelChanged(oldValue, newValue);

            // Matches by ID rather than by reference. For example, a selected item with ID 7 maps
            // to the new item with ID 7, or to null if that item is gone or newValue is null.
            CurrentServiceItemLite = CurrentServiceItemLite != null ? newValue?.FirstOrDefault(i => i.ID == CurrentServiceItemLite.ID) : null;
        }

        private bool CanOpenServiceItemLiteEdit()
        {
            // Items whose IDObjectType is 2100 cannot be opened for editing.
            return CurrentServiceItemLite != null && CurrentServiceItemLite.IDObjectType != 2100 && CanShowView(_serviceItemLiteEditCriteria);
        }

        private async Task OpenServiceItemLiteEdit()
        {
            // The item is captured first, so the loads and the opened view use one instance even
            // if the selection changes during the awaits.
            ServiceItemLite item = CurrentServiceItemLite;

            using (BusyBlock)
            {
                // The busy block ends after all loads finish. If any load fails, the exception
                // propagates from WhenAll and the view is not shown.
                await Task.WhenAll(
                    item.EnsureItemPropCollectionAsync(),
                    item.EnsureItemServiceAsync(),
                    item.EnsureItemTextCollectionAsync(),
                    item.EnsureObjectAttributeTreeCollectionAsync(),
                    item.EnsurePriceListItemDetailCollection()
                );
            }

            await ShowView(new ViewCriteria(_serviceItemLiteEditCriteria.Code, new ParameterMap(1) { { "ServiceItemLite", item } }));
        }

        public string GetUnitName(int idUnit)
        {
            // An unknown unit ID gives an empty string instead of null.
            return UnitDial.GetEntry("ID", idUnit)?.Name ?? string.Empty;
        }
    }
}
