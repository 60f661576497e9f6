/*
 * Edit view model whose Model is the ServiceItemLite passed in under the "ServiceItemLite"
 * parameter, or null when that parameter is absent.
 */
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Interfaces;
using AvalancheX.Extensions;
using AvalancheX.Tools;
using System.Threading.Tasks;
using VELVITO.Library.BELSADEX.Item;

namespace VELVITO.ViewModels.BELSADEX.Item
{
    public sealed class ServiceItemLiteEditViewModel : ViewModelBase<ServiceItemLite>
    {
        /// <summary>
        /// Unlike the other dial properties, this one returns the result of GetShallowCopy(true),
        /// which is called again on every read.
        /// </summary>
        public Dial ItemServiceKindDial => (Dial)DialContainer.GetDial("ItemServiceKindX").GetShallowCopy(true);

        public ServiceItemLiteEditViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
            : base(exceptionHandler, viewService)
        {
        }

        protected override Task LoadModelCore()
        {
            // Model must be assigned before the base load runs so that the base step sees the
            // passed item.
            Model = Parameters.GetValue<string, object, ServiceItemLite>("ServiceItemLite", null);
            return base.LoadModelCore();
        }

        protected override string[] GetRequiredDialCodes()
        {
            return ["ItemServiceKindX", "PriceRoundValueX"];
        }
    }
}
