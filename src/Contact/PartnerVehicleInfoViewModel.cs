/*
 * Lists partner vehicles for a set of contact IDs and opens the selected one for editing.
 * IDContactList comes from the view parameters or from LoadModelAsync(int[]), and an empty list
 * gives an empty collection without a fetch. OpenPartnerVehicleEditCommand passes the selected
 * row's IDContact to the PartnerVehicleEdit view. When that view returns a record, the command
 * reloads the row.
 */
using System;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using VELVITO.Library.Contact;
using VELVITO.Library.BELSADEX.Contact;
using VELVITO.ViewModels.BELSADEX.Properties;
namespace VELVITO.ViewModels.BELSADEX.Contact
{
	public sealed class PartnerVehicleInfoViewModel : ViewModelBase<PartnerVehicleInfoCollection>
	{
		/// <summary>
		/// Serves both as the permission check in CanOpenPartnerVehicleEdit and, through its Code,
		/// as the base for the criteria built with parameters when opening.
		/// </summary>
		private ViewCriteria _partnerVehicleEditCriteria = new ViewCriteria("PartnerVehicleEdit");

		private PartnerVehicleInfo _currentPartnerVehicleInfo;
		public PartnerVehicleInfo CurrentPartnerVehicleInfo
		{
			get
			{
				return _currentPartnerVehicleInfo;
			}
			set
			{
				SetProperty(ref _currentPartnerVehicleInfo, value, null, "CurrentPartnerVehicleInfo");
			}
		}

		public int[] IDContactList { get; private set; }

		public VehicleKindDial VehicleKindDial => (VehicleKindDial)base.DialContainer.GetDial("VehicleKindDialX");

		public AsyncCommand OpenPartnerVehicleEditCommand { get; private set; }

		public PartnerVehicleInfoViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
			: base(exceptionHandler, viewService)
		{
			OpenPartnerVehicleEditCommand = new AsyncCommand(OpenPartnerVehicleEdit, CanOpenPartnerVehicleEdit, Resources.OpenCommand, base.CommandManager);
		}

		protected override void InitializeParameters(ParameterMap parameters)
		{
			// A missing key gives an empty array, so LoadModelCore can test Length without a null
			// check.
			IDContactList = (parameters.TryGetValue("IDContactList", out object value) ? ((int[])value) : Array.Empty<int>());
		}

		protected override string[] GetRequiredDialCodes()
		{
			return new string[1] { "VehicleKindDialX" };
		}

		protected override async Task LoadModelCore()
		{
			base.Model = ((IDContactList.Length != 0) ? (await PartnerVehicleInfoCollection.GetAsync(IDContactList, int.MinValue)) : PartnerVehicleInfoCollection.Empty());
		}

		private bool CanOpenPartnerVehicleEdit()
		{
			if (CurrentPartnerVehicleInfo != null)
			{
				return base.CanShowView(_partnerVehicleEditCriteria);
			}
			return false;
		}

		private async Task OpenPartnerVehicleEdit()
		{
			ParameterMap p = new ParameterMap(1) { 
			{
				"IDContact",
				CurrentPartnerVehicleInfo.IDContact
			} };
			// IDContact is the key PartnerVehicleEditViewModel reads, so that view loads the
			// existing record instead of creating one.
			ViewCriteria viewCriteria = new ViewCriteria(_partnerVehicleEditCriteria.Code, p);
			if ((await ShowView<PartnerVehicleEdit>(viewCriteria)) != null)
			{
				await CurrentPartnerVehicleInfo.ReloadPartnerAsync();
			}
		}

		public string GetVehicleKindName(int idVehicleKind)
		{
			// An ID missing from the dial yields an empty string rather than null.
			return VehicleKindDial.GetEntry("ID", idVehicleKind)?.Name ?? string.Empty;
		}

		public async Task LoadModelAsync(int[] idContactList)
		{
			// Null becomes an empty array, so LoadModelCore can still test Length without a null
			// check.
			IDContactList = idContactList ?? Array.Empty<int>();
			await LoadModelAsync();
		}
	}
}
