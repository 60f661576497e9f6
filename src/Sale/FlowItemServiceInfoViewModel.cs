/*
 * Presents a tree of sale service items one level at a time, so the user can browse groups, filter
 * by text and enter amounts. LoadModelCore fetches the collection from the view parameters.
 * OnModelChanged then fills one of two bound lists with the children of the starting parent. From
 * then on, any change of ParentFlowItemServiceInfo or FilterText rebuilds those lists through
 * UpdateHelperFlowItemServiceInfoCollections. Each rebuild, and each Amount change on a child
 * item, recomputes HasDifferentLevelParents and SelectedFlowItemServiceInfoList from the list
 * collection.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Extensions;
using AvalancheX.Tools;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VELVITO.Library.Common;
using VELVITO.Library.Core;
using VELVITO.Library.BELSADEX.Sale;
using VELVITO.Library.Item;

namespace VELVITO.ViewModels.BELSADEX.Sale
{
    public sealed class FlowItemServiceInfoViewModel : ViewModelBase<FlowItemServiceInfoCollection>
    {
        private string _filterText = string.Empty;
        private bool _hasDifferentLevelParents;
        /// <summary>
        /// The group whose children are shown; null means the top level, whose items carry IDParent
        /// int.MinValue.
        /// </summary>
        private FlowItemServiceInfo _parentFlowItemServiceInfo;
        private FlowItemServiceInfo[] _selectedFlowItemServiceInfoList = Array.Empty<FlowItemServiceInfo>();

        public string FilterText
        {
            get => _filterText;
            set => SetProperty(ref _filterText, value, OnFilterTextChanged);
        }

        public bool HasDifferentLevelParents
        {
            get => _hasDifferentLevelParents;
            private set => SetProperty(ref _hasDifferentLevelParents, value);
        }

        /// <summary>
        /// Only one of these two lists is filled at a time; the other is cleared on every rebuild.
        /// </summary>
        public ObservableCollection<FlowItemServiceInfo> LevelFlowItemServiceInfoCollection { get; } = new ObservableCollection<FlowItemServiceInfo>();
        public ObservableCollection<FlowItemServiceInfo> TileFlowItemServiceInfoCollection { get; } = new ObservableCollection<FlowItemServiceInfo>();
        public RelayCommand MoveToParentLevelCommand { get; private set; }
        public RelayCommand<FlowItemServiceInfo> MoveToChildLevelCommand { get; private set; }
        public RelayCommand<FlowItemServiceInfo> SetOptimalAmountCommand { get; private set; }

        public FlowItemServiceInfo ParentFlowItemServiceInfo
        {
            get => _parentFlowItemServiceInfo;
            private set => SetProperty(ref _parentFlowItemServiceInfo, value);
        }

        public FlowItemServiceInfo[] SelectedFlowItemServiceInfoList
        {
            get => _selectedFlowItemServiceInfoList;
            private set => SetProperty(ref _selectedFlowItemServiceInfoList, value);
        }

        /// <summary>
        /// The dial codes read here must stay listed in GetRequiredDialCodes.
        /// </summary>
        public CurrencyDial CurrencyDial => (CurrencyDial)DialContainer.GetDial("CurrencyX");
        public UnitDial UnitDial => (UnitDial)DialContainer.GetDial("UnitX");

        public FlowItemServiceInfoViewModel(IExceptionHandler exceptionHandler, IViewService viewService) : base(exceptionHandler, viewService)
        {
            MoveToParentLevelCommand = new RelayCommand(MoveToParentLevel, CanMoveToParentLevel, string.Empty, CommandManager);
            MoveToChildLevelCommand = new RelayCommand<FlowItemServiceInfo>(MoveToChildLevel, CanMoveToChildLevel, string.Empty, CommandManager);
            SetOptimalAmountCommand = new RelayCommand<FlowItemServiceInfo>(SetOptimalAmount, CanSetOptimalAmount, string.Empty, CommandManager);
        }

        protected override string[] GetRequiredDialCodes()
        {
            return new string[] { "CurrencyX", "UnitX" };
        }

        protected async override Task LoadModelCore()
        {
            // IDItemSortiment must be present as a boxed int; the other IDs fall back to
            // int.MinValue as the "not given" value.
            Model = await FlowItemServiceInfoCollection.GetAsync((int)Parameters["IDItemSortiment"],
                Parameters.TryGetValue("IDOrderingType", out object argIDOrderingType) ? (int)argIDOrderingType : int.MinValue,
                Parameters.TryGetValue("IDCurrency", out object argIDCurrency) ? (int)argIDCurrency : int.MinValue,
                ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch,
                Parameters.TryGetValue("IDContactCustomer", out object argIDContactCustomer) ? (int)argIDContactCustomer : int.MinValue,
                Parameters.GetValue("IDTaxRule", int.MinValue),
                Parameters.GetValue("VATDate", DateTime.MinValue));
        }

        protected override void OnModelChanged(FlowItemServiceInfoCollection oldValue, FlowItemServiceInfoCollection newValue)
        {
            base.OnModelChanged(oldValue, newValue);

            LevelFlowItemServiceInfoCollection.Clear();
            TileFlowItemServiceInfoCollection.Clear();

            if (newValue != null)
            {
                // Without an IDParent parameter the start level is the root, where items have
                // IDParent int.MinValue.
                var idParent = Parameters.TryGetValue("IDParent", out object argIDParent) ? (int)argIDParent : int.MinValue;
                var flowItemServiceInfoList = newValue.Where(i => i.IDParent == idParent);

                // Tiles are used only when every item is a group and at least one has an image,
                // for example three groups with one picture. A single non-group item, or an empty
                // level (All is true, Any is false), selects the level list.
                var targetFlowItemServiceInfoCollection = flowItemServiceInfoList.All(i => i.IsGroupItem)
                    && flowItemServiceInfoList.Any(i => !string.IsNullOrEmpty(i.ImageFileName))
                    ? TileFlowItemServiceInfoCollection
                    : LevelFlowItemServiceInfoCollection;

                if (Parameters.TryGetValue("Amount", out object argAmount))
                {
                    // decimal.MinValue means "no preset"; any other boxed decimal is written to
                    // every item in the model, not only to the shown level.
                    if (argAmount is decimal amount && amount != decimal.MinValue)
                    {
                        foreach (var i in newValue)
                        {
                            i.Amount = amount;
                        }
                    }
                }

                foreach (var item in flowItemServiceInfoList)
                {
                    targetFlowItemServiceInfoCollection.Add(item);
                }

                // If no item has that ID, the parent stays null and the view shows the root's
                // direct children.
                ParentFlowItemServiceInfo = newValue.FirstOrDefault(i => i.ID == idParent);
            }

            HasDifferentLevelParents = GetHasDifferentLevelParents();
            SelectedFlowItemServiceInfoList = GetSelectedFlowItemServiceInfoList();
        }

        protected override void OnModelChildChanged(object sender, AvalancheX.Business.ChildChangedEventArgs e)
        {
            base.OnModelChildChanged(sender, e);

            // PropertyChangedArgs may be null, and the ?. then makes the check false.
            if (e.PropertyChangedArgs?.PropertyName == nameof(FlowItemServiceInfo.Amount))
            {
                SelectedFlowItemServiceInfoList = GetSelectedFlowItemServiceInfoList();
            }

        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Moving between levels through either command rebuilds the lists here, using the
            // current filter.
            if (propertyName == nameof(ParentFlowItemServiceInfo))
            {
                UpdateHelperFlowItemServiceInfoCollections(_filterText);
            }
        }

        private void OnFilterTextChanged(string oldValue, string newValue)
        {
            UpdateHelperFlowItemServiceInfoCollections(_filterText);
        }

        private void UpdateHelperFlowItemServiceInfoCollections(string filterText)
        {
            LevelFlowItemServiceInfoCollection.Clear();
            TileFlowItemServiceInfoCollection.Clear();

            if (Model != null)
            {
                // Blank or whitespace-only text counts as no filter.
                var filterCriteriaFilled = !string.IsNullOrWhiteSpace(filterText);
                var idParent = ParentFlowItemServiceInfo?.ID ?? int.MinValue;
                var compareInfo = CultureInfo.InvariantCulture.CompareInfo;
                var cmpOptions = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;

                // With a filter, the search runs over GetChildItems for the current parent and
                // keeps only non-group items whose code or name contains the text. The comparison
                // ignores case and diacritics, so "cafe" matches "Café". Without a filter, only
                // direct children of the parent are listed.
                var flowItemServiceInfoList = filterCriteriaFilled
                    ? Model.GetChildItems(idParent, true).Where(i => !i.IsGroupItem && (compareInfo.IndexOf(i.ItemCode, filterText, cmpOptions) >= 0 || compareInfo.IndexOf(i.ItemName, filterText, cmpOptions) >= 0))
                    : Model.Where(i => i.IDParent == idParent);

                // Filtered results contain no groups, so they always land in the level list.
                var targetFlowItemServiceInfoCollection = flowItemServiceInfoList.All(i => i.IsGroupItem)
                    && flowItemServiceInfoList.Any(i => !string.IsNullOrEmpty(i.ImageFileName))
                    ? TileFlowItemServiceInfoCollection
                    : LevelFlowItemServiceInfoCollection;

                foreach (var item in flowItemServiceInfoList)
                {
                    targetFlowItemServiceInfoCollection.Add(item);
                }
            }

            HasDifferentLevelParents = GetHasDifferentLevelParents();
            SelectedFlowItemServiceInfoList = GetSelectedFlowItemServiceInfoList();
        }

        /// <summary>
        /// At the root the parent is null, so the command is disabled there.
        /// </summary>
        private bool CanMoveToParentLevel() => ParentFlowItemServiceInfo != null && Model != null;

        private void MoveToParentLevel()
        {
            var idGrandParent = ParentFlowItemServiceInfo.IDParent;
            // A missing grandparent ID, or one not found in the model, returns the view to the
            // root.
            var newParentFlowItemServiceInfo = idGrandParent != int.MinValue ? Model.FirstOrDefault(i => i.ID == idGrandParent) : null;

            ParentFlowItemServiceInfo = newParentFlowItemServiceInfo;
        }

        private bool CanMoveToChildLevel(FlowItemServiceInfo obj) => obj != null;

        private void MoveToChildLevel(FlowItemServiceInfo obj)
        {
            ParentFlowItemServiceInfo = obj;
        }

        /// <summary>
        /// Example: Amount 2 and OptimalAmount 5 enables the command; once the amount is set to 5,
        /// or when OptimalAmount is 0, it is disabled.
        /// </summary>
        private bool CanSetOptimalAmount(FlowItemServiceInfo obj) => obj != null && obj.Amount != obj.OptimalAmount && obj.OptimalAmount > 0.0M && !IsBusy;

        private void SetOptimalAmount(FlowItemServiceInfo obj)
        {
            // The change to Amount reaches OnModelChildChanged, which refreshes the selection.
            obj.Amount = obj.OptimalAmount;
        }

        private bool GetHasDifferentLevelParents()
        {
            // Example: the parent has ID 5 and filter hits have IDParent 7 and 9, so the result is
            // true. If every hit has IDParent 7 it is still true, because 7 differs from 5. An
            // empty list gives false.
            var parentIDs = LevelFlowItemServiceInfoCollection.Select(i => i.IDParent).Distinct();

            if (parentIDs.Count() > 1)
            {
                return true;
            }

            if (parentIDs.Count() == 1)
            {
                return parentIDs.First() != (ParentFlowItemServiceInfo?.ID ?? int.MinValue);
            }

            return false;
        }

        /// <summary>
        /// Only items in the list view count; groups, which a preset amount reaches too, never do.
        /// </summary>
        private FlowItemServiceInfo[] GetSelectedFlowItemServiceInfoList()
        {
            // Items with an Amount of zero or below are left out. The array is rebuilt after each
            // list rebuild and each Amount change.
            return LevelFlowItemServiceInfoCollection.Where(i => !i.IsGroupItem && i.Amount > 0.0M).ToArray();
        }

        public string GetCurrencySymbol(int idCurrency)
        {
            // Returns an empty string when the currency has no dial entry.
            return CurrencyDial.GetEntry("ID", idCurrency)?.SG ?? string.Empty;
        }

        public string GetUnitName(int idUnit)
        {
            return UnitDial.GetEntry("ID", idUnit)?.Name ?? string.Empty;
        }
    }
}
