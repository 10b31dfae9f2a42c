using System;
using System.Linq;
using Xamarin.Forms;
using TaltaTra.Helpers;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Ui.Navigation;
using TaltaTra.Ui.Helper;

namespace TaltaTra.Ui
{
	/// <summary>
	/// Side-menu shell: the menu page as master and a navigation page wrapping MainPageDetail as
	/// detail. It registers itself and its detail in NavigationState, so only one instance should
	/// be live at a time.
	/// </summary>
	internal class MainPage: MasterDetailPage, IApiCallerDone
	{
		 //---------------------------------------------
		 // Data fields
		 //---------------------------------------------
		 PageBase pageBase = null;
		 MenuPage menuPage = null;
		 MainPageDetail detailPage = null;
		 bool? isLandscape;
		//---------------------------------------------
		//
		//---------------------------------------------
		internal MainPage() 
		{
		    // Basic layout
		    Title = "BelvaTia";
		    BackgroundColor = UiConstants.DefaultBackgroundColor;
	
	        // Page util
	        pageBase = new PageBase(this, true);
		
	        // Parameters, properties
		    IsGestureEnabled = false;
		    BindingContext = NavigationState.MenuSelection;
		
		    // Menu
		    menuPage = new MenuPage();
		    menuPage.Title = "BelvaTia";
		    
		    // Afegim la pàgina de menú al lateral
		    Master = menuPage;
		    
			// Tancem res pendent
		    var oldDetailPage = NavigationState.DetailPage;
		    // A previous detail page left in NavigationState is cleaned up before it is replaced,
		    // so it stops reacting to shared messages.
		    if (oldDetailPage != null)
		    {
		    	oldDetailPage.CleanUp();
		    	NavigationState.DetailPage = null;
		    }
		    
		    // Detall
		    detailPage = new MainPageDetail(false);
			detailPage.Title = "BelvaTia";
			// Stored before the navigation page is built, so code reached from the following steps
			// finds the new detail page.
			NavigationState.DetailPage = detailPage;
			
			var navPage = new NavigationPage(detailPage) { BarTextColor = UiConstants.BarTextColor };
			Detail = navPage;
			
			if (Device.OS == TargetPlatform.Android)
			{
			    navPage.BarBackgroundColor = UiConstants.BarBackgroundColor;
			}
			else if (Device.OS == TargetPlatform.iOS)
			{
			    navPage.BarBackgroundColor = UiConstants.BarBackgroundColor;
			}
			else
			{
			    navPage.BarBackgroundColor = UiConstants.BarBackgroundColor;
			}
			
			// Later calls use this to pop pages, including CallInvalidResult. It must be the page
			// assigned to Detail, not a new one.
			NavigationState.NavigationPage = Detail as NavigationPage;
			
		    NavigationState.MainPage = this;
			detailPage.SwipeRight += SwipeRight;
			
			// The shell starts with the detail showing and the menu closed.
			IsPresented = false;
			
			// Preparem la toolbar en acord amb que està seleccionat.
			NavigationState.MenuSelection.RefreshToolBarItems(NavigationState.ToolBarPage);
			
			// Preparem el contingut del detall en acord amb que està seleccionat.
			detailPage.OnPagesModified();
		
			// Crides pageBase
			pageBase.OnAppearing();
			 
			// Iniciar login si s'escau, etc.
			MainPageCommon.PrepareCallsByStart(pageBase);
		}
		
		//---------------------------------------------
		// Final de ús de la instància
		//
		// Eliminar tota referència, event, etc (que no s'elimini amb la col·lecció).
		//---------------------------------------------
		internal void CleanUp()
		{
			// pageBase is set to null here, so TaskDone and CallResultOk do nothing after cleanup.
			UnsubscribeFromInternalEvents();
			if (pageBase != null)
			{
				pageBase.OnDisappearing();
				pageBase = null;
			}
		}
		
		//---------------------------------------------
		// Passar de la pàgina principal al menú
		//---------------------------------------------
		void SwipeRight(object sender, EventArgs args)
		{
			var currentMenuEntry = NavigationState.MenuSelection.CurrentMenuEntrySelected;
			// For these menu kinds a right swipe is left to the detail content and does not open
			// the menu.
			if (currentMenuEntry.Kind == MenuKind.Undefined || 
			    currentMenuEntry.Kind == MenuKind.ListOfFlights || 
			    currentMenuEntry.Kind == MenuKind.UserFlightsFilter)
			{
				return;
			}
			// The menu opens only from the first detail item. A swipe on any other item stays
			// within the detail.
			if (!IsPresented && NavigationState.DetailPage.SelectedItem == NavigationState.MenuSelection.DetailItems.First())
			{
	        	IsPresented = true;
        	}
		}
		
		//-----------------------------------------------------------
		// Event de control life-cycle
		//-----------------------------------------------------------
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Subscriptions exist only while the page is visible. Each one is removed in
			// OnDisappearing, so repeated appearing does not register twice.
			SubscribeToInternalEvents();
			if (pageBase != null)
			{
				pageBase.OnAppearing();
			}
		}
		
		//-----------------------------------------------------------
		// Event de control life-cycle
		//-----------------------------------------------------------
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			UnsubscribeFromInternalEvents();
			if (pageBase != null)
			{
				// Stopped while the page is hidden; OnAppearing starts it again.
				pageBase.OnDisappearing();
			}
		}
		
		//-----------------------------------------------------------
		// Event de control life-cycle
		//-----------------------------------------------------------
		void SubscribeToInternalEvents()
		{
			// Un event pel canvi de selecció de menú
			MessagingCenter.Subscribe<InternalEvent>(this, "MenuEntrySelected", (eventMessage) => {
				
				// Messages can arrive from any thread. Toolbar and detail changes must run on the
				// UI thread.
				UiHelper.BeginInvokeOnMainThreadSafe(() => {
				    // Preparem la toolbar en acord amb que està seleccionat.
				    NavigationState.MenuSelection.RefreshToolBarItems(NavigationState.ToolBarPage);
				
					// Preparem el contingut del detall en acord amb que està seleccionat.
					detailPage.OnPagesModified();
				    
					// Ens assegurem que es mostra el detall
				    IsPresented = false;
				});
			});
			
			// Un event per facilitar ensenyar el menú
			MessagingCenter.Subscribe<InternalEvent>(this, "ShowMenu", (eventMessage) => {
				
				UiHelper.BeginInvokeOnMainThreadSafe(() => {
				    IsPresented = true;
				});
			});
			
		}
		
		//-----------------------------------------------------------
		// Event de control life-cycle
		//-----------------------------------------------------------
		void UnsubscribeFromInternalEvents()
		{
			// Un event pel canvi de selecció de menú
			MessagingCenter.Unsubscribe<InternalEvent>(this, "MenuEntrySelected");
			
			// Un event per facilitar ensenyar el menú
			MessagingCenter.Unsubscribe<InternalEvent>(this, "ShowMenu");
		}
		
		//-----------------------------------------------------------
		// Canvi d'orientació
		//-----------------------------------------------------------
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			
			bool currentIsLandscape = UiHelper.IsLandscape;
			// OnSizeAllocated fires on every layout pass. The message goes out only on the first
			// pass or on a real change between portrait and landscape.
			if (isLandscape == null || currentIsLandscape != isLandscape)
			{
				isLandscape = currentIsLandscape;
				MessagingCenter.Send<InternalEvent>(new InternalEvent(), "OrientationChanged");
			}
		}
		
		//-----------------------------------------------------------
		// Control de Menu visible o no
		//-----------------------------------------------------------
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			// Other pages learn that the menu was opened or closed, whether by code or by the
			// user.
			if (propertyName == "IsPresented")
			{
				MessagingCenter.Send(new InternalEvent(), "MenuPresentedChanged");
			}
		}
		
		//--------------------------------------------------------------------------------
		// Varis
		//--------------------------------------------------------------------------------
		public void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException)
		{
			if (pageBase != null)
			{
				pageBase.TaskDone(callerWaiting, result, raisedException);
			}
		}

		public void CallInvalidResult(CallerWaiting callerWaiting, object result)
		{
			// An invalid result leaves the pushed page and returns to the previous one. The pop is
			// not awaited.
			NavigationState.NavigationPage.Navigation.PopAsync();
		}
		
		public void CallResultOk(CallerWaiting callerWaiting, object result)
		{
			// Shared result handling runs before the waiting indicators are hidden. pageBase may
			// already be null here.
			MainPageCommon.CallResultOk(pageBase, callerWaiting, result);
			
			// Amaguem els possibles indicadors de waiting
	        if (pageBase != null)
	        {
	            pageBase.HideWaiting();
	            pageBase.HideIncrementalLoading();
	        }
		}
		
		public Uri AlternativeWebpage(CallerWaiting callerWaiting)
		{
			return new Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
		}
	}
}
