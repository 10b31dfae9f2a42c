using System;
using TaltaTra.Common.Container;
using TaltaTra.Helpers;
using TaltaTra.Logic.Service;
using TaltaTra.Ui.Helper;

namespace TaltaTra.Ui
{
	/// <summary>
	/// Common things to Flights masterpage dans flight detail page
	/// </summary>
	internal static class MainPageCommon
	{
		/// <summary>
		/// List of flights... need to put it in the common base class
		/// </summary>
		internal static FlightsContainer Flights
		{
			// This is shared by the flights master page and the detail page. Null means the
			// flights are not loaded yet, and that triggers the first load.
			get;
			set;
		}

		/// <summary>
		/// Filter criterias... need to put it in the common base class
		/// </summary>
		internal static FiltersCriteriaResponseContainer FilterCriterias
		{
			get;
			set;
		}

		/// <summary>
		/// Prepare calls by start
		/// </summary>
		/// <param name="pageBase">Current pageBase</param>
		internal static void PrepareCallsByStart(PageBase pageBase)
		{
			if (pageBase == null)
				throw new ArgumentNullException("pageBase");
			
			// Only the first load is issued here. Once Flights is set, later calls do nothing
			// until it is null again.
			if (Flights == null)
			{
				pageBase.ShowWaiting();
				//first time
				//which filter to apply ? default one in settings or parameter based (from caller)
				//test if empty from settings
				CallerWaiting callerWaitingOpenFlights;
				// Filters saved in settings give a filtered call. Without them, the unfiltered
				// list is requested.
				if (Settings.IsFilterDefinedInSettings())
				{
					callerWaitingOpenFlights = new CallerWaiting(CallKind.OpenFlightsFiltered, UiHelper.LanguageForApiCall, false, Settings.CurrentFilters());
				}
				else
				{
					callerWaitingOpenFlights = new CallerWaiting(CallKind.OpenFlights, UiHelper.LanguageForApiCall, true);
				}
				pageBase.EnqueueCaller(callerWaitingOpenFlights);
			}
		}

		/// <summary>
		/// Call result OK
		/// </summary>
        /// <param name="pageBase">Current pageBase</param>
        /// <param name="callerWaiting">Caller waiting</param>
        /// <param name="result">Result</param>
        internal static void CallResultOk(PageBase pageBase, CallerWaiting callerWaiting, object result)
		{
			if (callerWaiting == null)
				throw new ArgumentNullException("callerWaiting");

			if (callerWaiting.CallKind == CallKind.OpenFlightsFiltered || callerWaiting.CallKind == CallKind.OpenFlights)
			{
				// A result of another type leaves Flights null, so the next PrepareCallsByStart
				// loads again.
				Flights = result as FlightsContainer;
			}
		}
	}
}
