/*
 * Android picker renderer that applies the FontSize of a PickerExtended element as the native
 * control's text size. It adds nothing to property change handling beyond the base picker
 * behaviour.
 */
using System;
using System.ComponentModel;
using Android.Graphics.Drawables;
using TaltaTra.Droid.Extension;
using TaltaTra.Ui.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(PickerExtended), typeof(PickerExtendedRenderer))]
namespace TaltaTra.Droid.Extension
{
    public class PickerExtendedRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);
            // The size is set only when the element changes, so a later FontSize change is not
            // re-applied by this renderer.
            Control.TextSize = (Element as PickerExtended).FontSize;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
