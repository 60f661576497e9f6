/*
 * Runs a partner quick search on typed text and reports the outcome through the model and three
 * async events. SearchCommand, enabled once the text has two characters, calls
 * PartnerQuickSearch.ExecuteAsync with the role, object-type and exclusion filters read in
 * InitializeParameters, then counts Contact elements in the returned XML. In normal mode one hit
 * fills the model, several open the PartnerInfo picker view, and none clears the model. In
 * filtering mode, several hits or none fill IDContactList instead. Clear and the int.MinValue
 * sentinel mark the model as holding no contact.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using AvalancheX;
using AvalancheX.Client;
using AvalancheX.Client.Components;
using AvalancheX.Client.Interfaces;
using AvalancheX.Extensions;
using AvalancheX.Threading;
using VELVITO.Library.Contact;
using VELVITO.ViewModels.BELSADEX.Properties;
namespace VELVITO.ViewModels.BELSADEX.Contact
{
	public sealed class PartnerQuickSearchViewModel : ViewModelBase<PartnerQuickSearchViewModel.QuickSearchModel>
	{
		/// <summary>
		/// Holds the chosen contact and the search text; int.MinValue in IDContact and
		/// IDContactType means no contact is chosen.
		/// </summary>
		public sealed class QuickSearchModel : ObservableBase
		{
			private int _idContact = int.MinValue;

			private int _idContactType = int.MinValue;

			private string _contactName = string.Empty;

			private string _searchedText = string.Empty;

			public int IDContact
			{
				get
				{
					return _idContact;
				}
				set
				{
					SetProperty(ref _idContact, value, null, "IDContact");
				}
			}

			public int IDContactType
			{
				get
				{
					return _idContactType;
				}
				set
				{
					SetProperty(ref _idContactType, value, null, "IDContactType");
				}
			}

			public string ContactName
			{
				get
				{
					return _contactName;
				}
				set
				{
					SetProperty(ref _contactName, value, null, "ContactName");
				}
			}

			public string SearchedText
			{
				get
				{
					return _searchedText;
				}
				set
				{
					SetProperty(ref _searchedText, value, null, "SearchedText");
				}
			}
		}

		public int[] AllowedObjectTypes { get; private set; }

		public int[] AllowedRoles { get; private set; }

		public bool AllowRemoveContact { get; private set; }

		/// <summary>
		/// Filled only in filtering mode, with the IDContact of every result when the count is not
		/// one; each search first resets it to empty.
		/// </summary>
		public int[] IDContactList { get; private set; }

		public bool IsInFilteringMode { get; private set; }

		public string[] NumIDExcludedList { get; private set; }

		public AsyncCommand SearchCommand { get; private set; }

		public RelayCommand RemoveContactCommand { get; private set; }

		public event AsyncEventHandler ResultFound;

		public event AsyncEventHandler ResultsFound;

		public event AsyncEventHandler ResultNotFound;

		public PartnerQuickSearchViewModel(IExceptionHandler exceptionHandler, IViewService viewService)
			: base(exceptionHandler, viewService)
		{
			SearchCommand = new AsyncCommand(Search, CanSearch, string.Empty, base.CommandManager);
			RemoveContactCommand = new RelayCommand(RemoveContact, CanRemoveContact, string.Empty, base.CommandManager);
		}

		protected override void InitializeParameters(ParameterMap parameters)
		{
			// Absent keys fall back to empty arrays or false, so later code can pass the filters
			// on without null checks.
			AllowedObjectTypes = (parameters.TryGetValue("AllowedObjectTypes", out object allowedObjectTypes) ? ((int[])allowedObjectTypes) : Array.Empty<int>());
			AllowedRoles = (parameters.TryGetValue("AllowedRoles", out object allowedRoles) ? ((int[])allowedRoles) : Array.Empty<int>());
			AllowRemoveContact = parameters.TryGetValue("AllowRemoveContact", out object allowRemoveContact) && (bool)allowRemoveContact;
			IsInFilteringMode = parameters.TryGetValue("IsInFilteringMode", out object isInFilteringMode) && (bool)isInFilteringMode;
			NumIDExcludedList = (parameters.TryGetValue("NumIDExcludedList", out object numIDExcludedList) ? ((string[])numIDExcludedList) : Array.Empty<string>());
		}

		protected override Task LoadModelCore()
		{
			base.Model = new QuickSearchModel
			{
				SearchedText = (base.Parameters.TryGetValue("SearchedText", out object searchedText) ? ((string)searchedText) : string.Empty)
			};
			return Task.CompletedTask;
		}

		private bool CanSearch()
		{
			if (!base.IsBusy && base.Model != null)
			{
				// Null text gives a null comparison, which is false. For example, "ab" enables the
				// command and "a" does not.
				return base.Model.SearchedText?.Length >= 2;
			}
			return false;
		}

		private async Task Search()
		{
			string result = string.Empty;
			// The busy block covers only the server call, and CanSearch returns false while IsBusy
			// is set.
			using (base.BusyBlock)
			{
				result = await PartnerQuickSearch.ExecuteAsync(base.Model.SearchedText, AllowedRoles, AllowedObjectTypes, NumIDExcludedList) ?? string.Empty;
			}
			// An empty reply is replaced by an empty Contacts root, because XDocument.Parse would
			// throw on an empty string; the count is then 0.
			XDocument xDocument = (string.IsNullOrEmpty(result) ? new XDocument(new XElement("Contacts")) : XDocument.Parse(result));
			int count = xDocument.Descendants("Contact").Count();
			bool found = count > 0;
			IDContactList = Array.Empty<int>();
			if (!IsInFilteringMode)
			{
				if (count == 0)
				{
					Clear();
					await MessageSupport.AddMessageAsync(MessageType.Warning, Resources.ContactNotFound);
				}
				else if (count == 1)
				{
					XElement contact = xDocument.Descendants("Contact").First();
					// A Contact element without one of these attributes makes .Value throw, and a
					// non-integer value makes XmlConvert throw FormatException.
					int idObjectType = XmlConvert.ToInt32(contact.Attribute("IDObjectType").Value);
					int idContact = XmlConvert.ToInt32(contact.Attribute("IDContact").Value);
					string contactName = contact.Attribute("ContactName").Value;
					base.Model.IDContact = idContact;
					base.Model.IDContactType = idObjectType;
					base.Model.ContactName = contactName;
					await RaiseResultFound();
				}
				else
				{
					// The raw XML reply is passed as the ContactIDs parameter, the same key
					// PartnerInfoViewModel reads to load its collection.
					ParameterMap p = new ParameterMap(5)
					{
						{ "AllowedObjectTypes", AllowedObjectTypes },
						{ "AllowedRoles", AllowedRoles },
						{ "ContactIDs", result },
						{ "NumIDExcludedList", NumIDExcludedList },
						{ "SearchedText", base.Model.SearchedText }
					};
					ViewCriteria viewCriteria = new ViewCriteria("PartnerInfo", p);
					PartnerInfo partnerInfo = await ShowView<PartnerInfo>(viewCriteria);
					// A null result leaves the model as it was, so a contact kept from an earlier
					// search still counts as found below.
					if (partnerInfo != null)
					{
						base.Model.IDContact = partnerInfo.IDContact;
						base.Model.IDContactType = partnerInfo.IDObjectType;
						base.Model.ContactName = partnerInfo.Name;
						await RaiseResultFound();
					}
				}
				// Found is recomputed from the model rather than from the count, because the
				// picker branch may end with no choice.
				found = base.Model.IDContact != int.MinValue;
			}
			else
			{
				if (count == 1)
				{
					XElement contact = xDocument.Descendants("Contact").First();
					int idObjectType = XmlConvert.ToInt32(contact.Attribute("IDObjectType").Value);
					int idContact = XmlConvert.ToInt32(contact.Attribute("IDContact").Value);
					string contactName = contact.Attribute("ContactName").Value;
					base.Model.IDContact = idContact;
					base.Model.IDContactType = idObjectType;
					base.Model.ContactName = contactName;
					await RaiseResultFound();
				}
				else
				{
					// With zero results this yields an empty array, Clear runs and ResultsFound is
					// raised. The check below then also raises ResultNotFound.
					IDContactList = (from p in xDocument.Descendants("Contact")
						select XmlConvert.ToInt32(p.Attribute("IDContact").Value)).ToArray();
					Clear();
					await RaiseResultsFound();
				}
				found = base.Model.IDContact != int.MinValue || IDContactList?.Length > 0;
			}
			if (!found)
			{
				await RaiseResultNotFound();
			}
		}

		private bool CanRemoveContact()
		{
			if (AllowRemoveContact)
			{
				QuickSearchModel model = base.Model;
				if (model == null)
				{
					return true;
				}
				// Enabled while the model holds a contact; with AllowRemoveContact off the command
				// is always disabled.
				return model.IDContact != int.MinValue;
			}
			return false;
		}

		private void RemoveContact()
		{
			Clear();
		}

		private void Clear()
		{
			base.Model.IDContact = int.MinValue;
			base.Model.IDContactType = int.MinValue;
			base.Model.ContactName = string.Empty;
		}

		private async Task RaiseResultFound()
		{
			// With no subscribers this does nothing. The handler is awaited, so Search continues
			// only after it finishes.
			if (this.ResultFound != null)
			{
				await this.ResultFound(this, EventArgs.Empty);
			}
		}

		private async Task RaiseResultsFound()
		{
			if (this.ResultsFound != null)
			{
				await this.ResultsFound(this, EventArgs.Empty);
			}
		}

		private async Task RaiseResultNotFound()
		{
			if (this.ResultNotFound != null)
			{
				await this.ResultNotFound(this, EventArgs.Empty);
			}
		}
	}
}
