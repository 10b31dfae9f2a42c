/*
 * An empty content page whose constructor sets no content or behaviour.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui
{
	internal class LoginFacebookPage : ContentPage 
	{	
		public LoginFacebookPage ()
		{
		}
	}
}
