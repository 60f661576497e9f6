/*
 * Shows a collection of partner records selected by a ContactIDs string, with CurrentPartnerInfo
 * as the selected row. ContactIDs comes from the view parameters or from LoadModelAsync(string),
 * and LoadModelCore turns it into the model. When ContactIDs is null or empty it uses an empty
 * collection instead of a fetch.
 */
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
namespace VELVITO.ViewModels.BELSADEX.Contact
{
	public sealed class PartnerInfoViewModel : ViewModelBase<PartnerInfoCollection>
	{
		private PartnerInfo _currentPartnerInfo;
		public PartnerInfo CurrentPartnerInfo
		{
			get
			{
				return _currentPartnerInfo;
			}
			set
			{
				SetProperty(ref _currentPartnerInfo, value, null, "CurrentPartnerInfo");
			}
		}

		public string ContactIDs { get; private set; }

		/// <summary>
		/// Casts the dial stored under ObjectTypeX, which is one of the codes GetRequiredDialCodes
		/// lists.
		/// </summary>
		public ObjectType ObjectTypeDial => (ObjectType)base.DialContainer.GetDial("ObjectTypeX");

		public PartnerInfoViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
			: base(exceptionHandler, viewService)
		{
		}

		protected override string[] GetRequiredDialCodes()
		{
			return new string[4] { "CountryX", "GenderTypeX", "LegalFormX", "ObjectTypeX" };
		}

		protected override void InitializeParameters(ParameterMap parameters)
		{
			// A missing key gives an empty string, and a non-string value throws
			// InvalidCastException.
			ContactIDs = (parameters.TryGetValue("ContactIDs", out object value) ? ((string)value) : string.Empty);
		}

		protected override async Task LoadModelCore()
		{
			base.Model = (string.IsNullOrEmpty(ContactIDs) ? PartnerInfoCollection.Empty() : (await PartnerInfoCollection.GetAsync(ContactIDs)));
		}

		public async Task LoadModelAsync(string contactIDs)
		{
			ContactIDs = contactIDs ?? string.Empty;
			await LoadModelAsync();
		}
	}
}
