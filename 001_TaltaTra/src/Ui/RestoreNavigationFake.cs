/*
 * Modal page with the default background and an empty stack layout. Its appear and disappear hooks
 * are empty, so showing it starts no API queue and subscribes to no events.
 */
using Xamarin.Forms;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Default;
using TaltaTra.Ui.Navigation;

namespace TaltaTra.Ui
{
	/// <summary>
	/// Page fake for Android to restore the navigation flow
	/// </summary>
    internal class RestoreNavigationFake : ContentPageExtended
	{
		internal RestoreNavigationFake ()
		{
			this.BackgroundColor = UiConstants.DefaultBackgroundColor;
			
			this.IsModal = true;
			var layout = new StackLayoutDefault{HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand};
			
			this.Content = layout;
		}
		
		protected override void AppearedHook ()
		{
		}
		
		protected override void DisappearedHook ()
		{
		}
	}
}
