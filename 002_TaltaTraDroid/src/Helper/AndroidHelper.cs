/*
 * Scales a bitmap down proportionally so that its width fits a maximum, as an extension method on
 * Bitmap. Bitmaps that are already narrow enough are returned untouched.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.View;
using Android.Text;
using Android.Util;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Graphics;
using TaltaTra.Logic.Platform;
using TaltaTra.Platform;
using TaltaTra.Ui.Helper;
using TaltaTra.Common.Helper;
using Xamarin.Forms.Platform.Android;

namespace TaltaTra.Droid.Helper
{
    internal static class AndroidHelper
    {       
        /// <summary>
        /// Example: a 2000x1000 bitmap with maxWidth 500 gets scale 0.25 on both axes and comes
        /// back as a new 500x250 bitmap. A bitmap whose width equals maxWidth is not scaled.
        /// </summary>
        internal static Bitmap ResizedBitmap(this Bitmap bm, float maxWidth)
        {
            int width = bm.Width;
            int height = bm.Height;
            float scaleWidth = 1;
            float scaleHeight = 1;

            if (width > maxWidth)
            {
                scaleWidth = maxWidth / width;
                scaleHeight = scaleWidth;
            }
            else
            {
                return bm;
            }

            // CREATE A MATRIX FOR THE MANIPULATION
            using (Matrix matrix = new Matrix())
            {
                // RESIZE THE BIT MAP
                matrix.PostScale(scaleWidth, scaleHeight);

                // "RECREATE" THE NEW BITMAP
                Bitmap resizedBitmap = Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix, false);
                // The source is disposed only on the resize path. Callers must stop using bm after
                // a resize, but still own it when it comes back unchanged.
                bm.Dispose();
                return resizedBitmap;
            }
        }
    }
}
