/*
 * Gives each navigation detail entry a localized display title chosen from its kind; the title,
 * ToString and the static lookup all return the same resource string.
 */
namespace TaltaTra.Ui.Navigation
{
	using TaltaTra.Resources;

	internal class DetailEntry
	{
		internal DetailEntry(DetailEntryKind kind)
		{
			this.Kind = kind;
		}

		internal DetailEntryKind Kind { get; set; }

		internal string SubKind { get; set; }

		/// <summary>
		/// Read-only title for display; it returns the same string as ToString, so a binding and a
		/// string conversion show the same text.
		/// </summary>
		public string Title
		{
			get
			{
				return this.ToString();
			}
		}

		public override string ToString()
		{
			return DetailEntryKindText(this.Kind, this.SubKind);
		}

		/// <summary>
		/// Maps a kind to its resource string; any kind without its own case, including values
		/// outside the listed ones, gets the unknown-menu text.
		/// </summary>
		internal static string DetailEntryKindText(DetailEntryKind detailEntryKind, string subKind)
		{
			switch (detailEntryKind)
			{
				case DetailEntryKind.OpenFlightsMap:
					return GlobalResources.OpenFlightsMap;
				case DetailEntryKind.OpenFlightsList:
					return GlobalResources.OpenFlightsList;
				case DetailEntryKind.Login:
					return GlobalResources.MenuLogin;
				case DetailEntryKind.Register:
					return GlobalResources.MenuRegister;
				case DetailEntryKind.UserProfile:
					return GlobalResources.MenuUserProfile;
				case DetailEntryKind.UserFlights:
					return GlobalResources.MenuUserFlights;
				case DetailEntryKind.ParameterNotification:
					return GlobalResources.MenuParametersNotification;
				case DetailEntryKind.ParameterLanguage:
					return GlobalResources.MenuParametersLanguage;
				case DetailEntryKind.Menu:
					return GlobalResources.Menu;
				case DetailEntryKind.UserFlightsFilter:
					return GlobalResources.MenuUserFlightsFilter;
				default:
					return GlobalResources.MenuUnknown;
			}
		}
	}
}
