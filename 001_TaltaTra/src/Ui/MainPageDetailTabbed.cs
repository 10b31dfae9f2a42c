using System;
using System.Linq;
using Xamarin.Forms;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Navigation;
using TabbedExtended = TaltaTra.Ui.Extension.TabbedPageExtended;

namespace TaltaTra.Ui
{
	/// <summary>
	/// Tabbed version of the detail area. The tabs are bound to MenuSelection.DetailItems, and the
	/// selected tab is kept in two-way sync with CurrentDetailEntrySelected.
	/// </summary>
	internal class MainPageDetailTabbed : TabbedExtended, IApiCallerDone
	{
		//---------------------------------------------
		// Data fields
		//---------------------------------------------
		PageBase pageBase = null;
		/// <summary>
		/// The initial menu choice is forced only on the first appearing. Later appearings keep
		/// whatever the user selected.
		/// </summary>
		bool firstAppearing;
		bool? isLandscape;
	
		//---------------------------------------------
		// Instanciació i Finalització de util
		//---------------------------------------------
	
		/// <summary>
		/// Instanciació. Crearà les pàgines de detall per a la pàgina i s'ajustarà a
		/// la selecció de navegació feta.
		/// </summary>
		internal MainPageDetailTabbed()
		{
			firstAppearing = true;
			
			BackgroundColor = UiConstants.DefaultBackgroundColor;
			
			// Page util (no ho fem automàticament)
	        pageBase = new PageBase(this, true);

		    // MultiPage
		    BindingContext = NavigationState.MenuSelection;
		    this.SetBinding(ItemsSourceProperty, "DetailItems");		
			// Two-way binding, so swiping between tabs also updates the shared selection that
			// other pages read.
			this.SetBinding(SelectedItemProperty, "CurrentDetailEntrySelected", BindingMode.TwoWay);
		    this.SetBinding(TitleProperty, "BarTitle");
		    
		    // Function to define the template for all sub-pages
			ItemTemplate = new DataTemplate(() => {
				// Every tab uses the same page type. Its content comes from the bound detail item.
				return new MainPageDetailBase();
			});
		    
		    // Current page changed
		    CurrentPageChanged += OnCurrentPageChanged;	

			// Emprem el nou event de tabbed. Aquest es el que cal fer anar
			PageChanged += OnCurrentPageChanged;

			// Called from the constructor because PageBase is not driven automatically.
			// OnAppearing calls it again each time the page shows.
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
			// Eliminar Bindings per evitar problemes
			RemoveBinding(ItemsSourceProperty);
			// Removing the bindings stops this page from updating, or being updated by, the shared
			// MenuSelection after cleanup.
			RemoveBinding(SelectedItemProperty);
			RemoveBinding(TitleProperty);

			// Anular esdeveniments
			CurrentPageChanged -= OnCurrentPageChanged;	
			// Both handlers are removed, because each one was attached in the constructor.
			PageChanged -= OnCurrentPageChanged;
		}
		
		//--------------------------------------------------------------------------------
		// Control canvi de pàgina actual
		//--------------------------------------------------------------------------------
		void OnCurrentPageChanged(object sender, EventArgs e)
		{
			// Actualitzar títol principal per al canvi
			RefreshPageTitle();
		}

		/// <summary>
		/// currentPage indexes DetailItems, so it must lie within that list's range.
		/// </summary>
		void OnCurrentPageChanged(int currentPage)
		{
			// Indiquem el canvi de pàgina al detail
			NavigationState.MenuSelection.CurrentDetailEntrySelected = NavigationState.MenuSelection.DetailItems[currentPage];

			// Actualitzar títol principal per al canvi
			RefreshPageTitle();
		}
		
		//--------------------------------------------------------------------------------
		// Actualitza la propietat Title de la pàgina, en acord amb el paràmetre adequat
		// BarTitle de la selecció de menú.
		//--------------------------------------------------------------------------------
		void RefreshPageTitle()
		{
			// The title is read from the current menu selection rather than from the tab, so it
			// follows a menu change too.
			Title = NavigationState.MenuSelection.BarTitle;
		}
		
		//--------------------------------------------------------------------------------
		// Event de control life-cycle
		//--------------------------------------------------------------------------------
		protected override void OnAppearing()
		{
			base.OnAppearing();
			SubscribeToInternalEvents();
			
			// Refrescar títol
			RefreshPageTitle();

			// Inicialitzar
			if (firstAppearing)
			{
				// Seleccionar opció inicial
				firstAppearing = false;
				// First throws if no menu entry is MapOfFlights. The map view is the required
				// starting choice.
				NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.First(m => m.Kind == MenuKind.MapOfFlights);
				
				// Preparem la toolbar en acord amb que està seleccionat.
				NavigationState.MenuSelection.RefreshToolBarItems();
				
				// Preparem el contingut del detall en acord amb que està seleccionat.
				OnPagesModified();
			}
			
			// Unlike MainPage, pageBase is kept across disappearing, so results of server calls
			// still reach it when the page shows again.
			if (pageBase != null)
			{
				pageBase.OnAppearing();
			}
		}

		//--------------------------------------------------------------------------------
		// Event de control life-cycle
		//--------------------------------------------------------------------------------
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			UnsubscribeFromInternalEvents();
			
			if (pageBase != null)
			{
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
				
				UiHelper.BeginInvokeOnMainThreadSafe(() => {
				    // Preparem la toolbar en acord amb que està seleccionat.
				    NavigationState.MenuSelection.RefreshToolBarItems();
				
					// Preparem el contingut del detall en acord amb que està seleccionat.
					OnPagesModified();
				    
					// Ens assegurem que es mostra el detall
				    SelectedItem = NavigationState.MenuSelection.DetailItems[1];
				});
			});
			
			// Un event per facilitar ensenyar el menú
			MessagingCenter.Subscribe<InternalEvent>(this, "ShowMenu", (eventMessage) => {
				
				UiHelper.BeginInvokeOnMainThreadSafe(() => {
				    // In this variant the first tab takes the place of the side menu, so showing
				    // the menu means selecting it.
				    SelectedItem = NavigationState.MenuSelection.DetailItems[0];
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
			// Announces only the first layout or a real change in orientation, not every size
			// pass.
			if (isLandscape == null || currentIsLandscape != isLandscape)
			{
				isLandscape = currentIsLandscape;
				MessagingCenter.Send<InternalEvent>(new InternalEvent(), "OrientationChanged");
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
			// An invalid result pops the page on top of the shared navigation stack. This works
			// only if NavigationState.NavigationPage has been set.
			NavigationState.NavigationPage.Navigation.PopAsync();
		}

		public void CallResultOk(CallerWaiting callerWaiting, object result)
		{
			MainPageCommon.CallResultOk(pageBase, callerWaiting, result);
			
			// Amaguem els possibles indicadors de waiting
	        if (pageBase != null)
	        {
	            pageBase.HideWaiting();
	            pageBase.HideIncrementalLoading();
	        }
		}
		
		public System.Uri AlternativeWebpage(CallerWaiting callerWaiting)
		{
			return new Uri(LogicConstants.DefaultWebpage(Helpers.Settings.CurrentLanguage));
		}
	}
	
}
