using System;
using System.ComponentModel;
using Android.Widget;
using TaltaTra.Ui.Control;
using TaltaTra.Droid.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(CustomRadioButton), typeof(TaltaTra.Droid.Controls.RadioButtonRenderer))]
namespace TaltaTra.Droid.Controls
{
	/// <summary>
	/// Keeps a native radio button and its Forms element in two-way sync for Text, Checked and
	/// TextSize.
	/// </summary>
	public class RadioButtonRenderer : ViewRenderer<CustomRadioButton, Android.Widget.RadioButton>
	{
		protected override void OnElementChanged(ElementChangedEventArgs<CustomRadioButton> e)
		{
			base.OnElementChanged(e);

			if (e == null)
				throw new ArgumentNullException(nameof(e));

			// Stop watching the old Element
			if (e.OldElement != null)
			{ 
				e.OldElement.PropertyChanged -= ElementOnPropertyChanged;
			}

			// Nothing to show once the element is removed
			if (e.NewElement == null)
			{
				return;
			}
 
			// Should I create the NativeControl or reuse the old one only set properties
			if (Control == null)
			{
				// Create the Android NativeControl and register Control inside Xamarin.Forms
				var radioButton = new Android.Widget.RadioButton(Context);

				// Subscribed only when the control is created, so a reused control keeps a single
				// handler.
				radioButton.CheckedChange += RadioButtonCheckedChange;

				SetNativeControl(radioButton);

			}

			// Set NativeControl properties with Element values
			Control.Text = e.NewElement.Text;
			// Setting Checked raises CheckedChange, which writes back the same value to the
			// element.
			Control.Checked = e.NewElement.Checked;
			Control.TextSize = e.NewElement.TextSize;

			// Register for further changes
			Element.PropertyChanged += ElementOnPropertyChanged;
		}

		private void RadioButtonCheckedChange (object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
		{
			//propagate change to the element
			Element.Checked = e.IsChecked;
		}
 
		// Keeps the native control up-to-date with the Xamarin.Forms Element
		private void ElementOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (Control == null)
				return;
			
			// Property names are matched as literal strings and must match the element's property
			// names.
			if (e.PropertyName == "Checked")
			{
				Control.Checked = Element.Checked;	
			} 
			else if (e.PropertyName == "Text")
			{
				Control.Text = Element.Text;
			} 
			else if (e.PropertyName == "TextSize")
			{
				Control.TextSize = Element.TextSize;
			} 
		}
	}
}
