/*
 * Loads a vehicle wheel store browser for the signed-in owner and branch, and exposes a search
 * command. The command runs the model's asynchronous search inside a busy block.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using System.Threading.Tasks;
using VELVITO.Library.Store;
using VELVITO.Library.BELSADEX.Store;
using VELVITO.ViewModels.BELSADEX.Properties;

namespace VELVITO.ViewModels.BELSADEX.Store
{
    public sealed class VehicleWheelStoreBrowserViewModel : ViewModelBase<VehicleWheelStoreBrowser>
    {
        public AsyncCommand SearchCommand
        {
            get; private set;
        }

        public VehicleWheelStoreBrowserViewModel(IExceptionHandler exceptionHandler, IViewService viewService) : base(exceptionHandler, viewService)
        {

            SearchCommand = new AsyncCommand(Search, CanSearch, Resources.SearchCommand, CommandManager);
        }

        protected override Task LoadModelCore()
        {
            // Model is loaded synchronously before the base load runs.
            Model = VehicleWheelStoreBrowser.Get(ApplicationContext.User.Identity.IDOwner, ApplicationContext.User.Identity.IDBranch);

            return base.LoadModelCore();
        }

        private bool CanSearch()
        {
            // Disabled while there is no model, when the model refuses to search, or while the
            // view model is busy.
            return (Model?.CanSearch() ?? false) && (!IsBusy);
        }

        private async Task Search()
        {
            // The using block disposes BusyBlock even if SearchAsync throws.
            using (BusyBlock)
            {
                await Model.SearchAsync();
            }
        }
    }
}
