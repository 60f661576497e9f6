/*
 * Edits a partner-vehicle record. It creates a new record when no IDContact parameter is given and
 * loads the existing one otherwise. For a new record, the owner link fields are copied from the
 * view parameters, and OnModelChanged keeps IDContact in step with the model that gets set.
 */
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Interfaces;
using AvalancheX.Extensions;
using VELVITO.Library.BELSADEX.Contact;
namespace VELVITO.ViewModels.BELSADEX.Contact
{
	public sealed class PartnerVehicleEditViewModel : ViewModelBase<PartnerVehicleEdit>
	{
		public int IDContact { get; private set; } = int.MinValue;

		public PartnerVehicleEditViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
			: base(exceptionHandler, viewService)
		{
		}

		protected override void InitializeParameters(ParameterMap parameters)
		{
			IDContact = parameters.GetValue("IDContact", int.MinValue);
		}

		protected override async Task LoadModelCore()
		{
			PartnerVehicleEdit partnerVehicleEdit = ((IDContact == int.MinValue) ? (await PartnerVehicleEdit.NewAsync(base.Parameters.GetValue("SPZ", string.Empty), base.Parameters.GetValue("IDPartnerType", int.MinValue))) : (await PartnerVehicleEdit.GetAsync(IDContact)));
			// Only a new record takes owner data from the parameters; a loaded record keeps its
			// stored link.
			if (IDContact == int.MinValue)
			{
				partnerVehicleEdit.PartnerVehicleLink.IDPartnerOwner = base.Parameters.GetValue("IDPartnerOwner", int.MinValue);
				partnerVehicleEdit.PartnerVehicleLink.IDContactOwner = base.Parameters.GetValue("IDContactOwner", int.MinValue);
				partnerVehicleEdit.PartnerVehicleLink.IDContactTypeOwner = base.Parameters.GetValue("IDContactTypeOwner", int.MinValue);
				// When IDContactOwner equals 4 the name stays empty. Any other value, including
				// the int.MinValue default, takes OwnerName from the parameters.
				partnerVehicleEdit.PartnerVehicleLink.OwnerName = ((partnerVehicleEdit.PartnerVehicleLink.IDContactOwner != 4) ? base.Parameters.GetValue("OwnerName", string.Empty) : string.Empty);
			}
			base.Model = partnerVehicleEdit;
		}

		protected override void OnModelChanged(PartnerVehicleEdit oldValue, PartnerVehicleEdit newValue)
		{
			base.OnModelChanged(oldValue, newValue);
			// A null model keeps the old ID. Once the model has an ID other than int.MinValue, a
			// later LoadModelCore uses GetAsync instead of NewAsync.
			IDContact = newValue?.IDContact ?? IDContact;
		}
	}
}
