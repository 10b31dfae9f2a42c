/*
 * Draws an extended image as a circle. The inherited image renderer supplies the picture, and this
 * renderer clips it to a circle filled with the fill color, then strokes a border ring of the set
 * thickness and color around it. A change to any of those three properties triggers a redraw.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TaltaTra.Droid.Extension;
using TaltaTra.Ui.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CircleImageExtended), typeof(CircleImageExtendedRenderer))]
namespace TaltaTra.Droid.Extension
{
    [Preserve(AllMembers = true)]
    public class CircleImageExtendedRenderer : ImageExtendedRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                // Below Lollipop, the view switches to a software layer, so the path clipping in
                // DrawChild is drawn without hardware acceleration.
                if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.Lollipop)
                {
                    SetLayerType(LayerType.Software, null);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // These properties are read only in DrawChild, so a redraw is enough to apply them.
            if (e.PropertyName == CircleImageExtended.BorderColorProperty.PropertyName ||
                e.PropertyName == CircleImageExtended.BorderThicknessProperty.PropertyName ||
                e.PropertyName == CircleImageExtended.FillColorProperty.PropertyName)
            {
                Invalidate();
            }
        }

        protected override bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            try
            {
                var radius = Math.Min(Width, Height)/2;

                var borderThickness = ((CircleImageExtended) Element).BorderThickness;

                // Half the border comes off the radius because a stroke is centred on its path.
                // For a 200x150 view with a border of 10, the radius is 75 - 5 = 70, and the ring
                // spans 65 to 75, inside the view.
                radius -= borderThickness/2;

                var path = new global::Android.Graphics.Path();
                path.AddCircle(Width/2, Height/2, radius, global::Android.Graphics.Path.Direction.Ccw);
                // Only the fill and the child are drawn inside the clip; Restore comes before the
                // border, so the ring is not clipped away.
                canvas.Save();
                canvas.ClipPath(path);

                var paint = new global::Android.Graphics.Paint();
                paint.AntiAlias = true;
                paint.SetStyle(global::Android.Graphics.Paint.Style.Fill);
                paint.Color = ((CircleImageExtended) Element).FillColor.ToAndroid();
                canvas.DrawPath(path, paint);
                paint.Dispose();

                var result = base.DrawChild(canvas, child, drawingTime);

                canvas.Restore();

                path = new global::Android.Graphics.Path();
                path.AddCircle(Width/2, Height/2, radius, global::Android.Graphics.Path.Direction.Ccw);

                var strokeWidth = ((CircleImageExtended) Element).BorderThickness;

                // A thickness of zero or less draws no ring.
                if (strokeWidth > 0)
                {
                    paint = new global::Android.Graphics.Paint();
                    paint.AntiAlias = true;
                    paint.StrokeWidth = strokeWidth;
                    paint.SetStyle(global::Android.Graphics.Paint.Style.Stroke);
                    paint.Color = ((CircleImageExtended) Element).BorderColor.ToAndroid();
                    canvas.DrawPath(path, paint);
                    paint.Dispose();
                }

                path.Dispose();

                return result;
            }
            catch (Exception)
            {
                // If anything in the circular drawing throws, the child is drawn plainly, without
                // clip, fill or border.
                return base.DrawChild(canvas, child, drawingTime);
            }
        }
    }
}
