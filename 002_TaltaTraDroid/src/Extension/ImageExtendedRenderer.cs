/*
 * Shows an image element in a native ImageView. A URI source is downloaded and decoded on a
 * background task, with one task per renderer at a time, and the task writes the bitmap into the
 * view when it finishes. A file source is loaded at once as a drawable resource of the app, looked
 * up by file name. The element's aspect maps to an ImageView scale type. Both the picture and the
 * aspect update on attachment and again when the matching property changes, and downloads decode
 * with one set of options shared by all renderers.
 */
using Android.Graphics;
using Android.Widget;
using TaltaTra.Ui.Extension;
using System;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using ImageExtended = TaltaTra.Ui.Extension.ImageExtended;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ImageExtended), typeof(TaltaTra.Droid.Extension.ImageExtendedRenderer))]
namespace TaltaTra.Droid.Extension
{
    public partial class ImageExtendedRenderer : ViewRenderer<Xamarin.Forms.Image, Android.Widget.ImageView>
    {
        /// <summary>
        /// Guards Dispose so the base disposal runs at most once.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Created by the first renderer constructed, then shared by every renderer and download.
        /// Setting all three densities to 1 keeps decoded images at their pixel size without
        /// density scaling, and Rgb565 stores two bytes per pixel with no alpha channel.
        /// </summary>
        private static Android.Graphics.BitmapFactory.Options decodingOptions;
        /// <summary>
        /// The download of the current source; cancelled when the source changes.
        /// </summary>
        private BitmapDownloaderTask downloaderTask;

        public ImageExtendedRenderer()
        {
            AutoPackage = false;

            if (decodingOptions == null)
            {
                decodingOptions = new Android.Graphics.BitmapFactory.Options();
                decodingOptions.InDensity = 1;
                decodingOptions.InPreferredConfig = Android.Graphics.Bitmap.Config.Rgb565;
                decodingOptions.InScreenDensity = 1;
                decodingOptions.InTargetDensity = 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            base.Dispose(disposing);
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                // The native view is created only on first attachment and kept across later
                // element changes.
                SetNativeControl(new Android.Widget.ImageView(Context));
            }
            // A detached renderer has no element to show.
            if (e.NewElement == null)
            {
                return;
            }
            UpdateBitmap();
            UpdateAspect();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Xamarin.Forms.Image.SourceProperty.PropertyName)
            {
                UpdateBitmap();
            }
            else if (e.PropertyName == Xamarin.Forms.Image.AspectProperty.PropertyName)
            {
                UpdateAspect();
            }
        }

        private void UpdateAspect()
        {
            ImageView.ScaleType type = ImageView.ScaleType.FitCenter;
            // AspectFill crops to fill the view and AspectFit fits inside it keeping proportions;
            // any other value, such as Fill, stretches the picture to the view size.
            if (Element.Aspect == Xamarin.Forms.Aspect.AspectFill)
            {
                type = ImageView.ScaleType.CenterCrop;
            }
            else if (Element.Aspect == Xamarin.Forms.Aspect.AspectFit)
            {
                type = ImageView.ScaleType.FitCenter;
            }
            else
            {
                type = ImageView.ScaleType.FitXy;
            }
            Control.SetScaleType(type);
        }

        private void UpdateBitmap()
        {
            // An earlier download that ends later must not overwrite the new picture.
            if (downloaderTask != null)
            {
                downloaderTask.Cancel(true);
                downloaderTask = null;
            }
            if (Element != null)
            {
                var uriSource = Element.Source as Xamarin.Forms.UriImageSource;
                if (uriSource != null)
                {
                    // The old picture is cleared, so it is not shown while the new download runs.
                    Control.SetImageBitmap(null);
                    downloaderTask = new BitmapDownloaderTask(Control);
                    // The task takes the absolute URI string as its single parameter.
                    downloaderTask.Execute(uriSource.Uri.AbsoluteUri);
                }

                var fileSource = Element.Source as Xamarin.Forms.FileImageSource;
                if (fileSource != null)
                {
                    var filepath = fileSource.File;
                    // The file name serves as a drawable resource name in the app's package, not
                    // as a path on disk, and the decoding runs on the calling thread.
                    var bitmap = Android.Graphics.BitmapFactory.DecodeResource(Resources, Resources.GetIdentifier(filepath, "drawable", Context.PackageName));
                    Control.SetImageBitmap(bitmap);
                }
            }
        }

        /// <summary>
        /// Picks a power-of-two sample size from the OutWidth and OutHeight that an earlier decode
        /// left in the options. Example: a 4000x3000 image with a 500x500 request halves to
        /// 2000x1500; the loop doubles the size to 2, then 4, and stops because 1500/4 = 375 is not
        /// above 500, returning 4 for a 1000x750 decode.
        /// </summary>
        private static int CalculateInSampleSize(Android.Graphics.BitmapFactory.Options options,
            int requestWidth, int requestHeight)
        {
            // Raw height and width of image
            var height = options.OutHeight;
            var width = options.OutWidth;
            var inSampleSize = 1;

            if (height > requestHeight || width > requestWidth)
            {
                var halfHeight = height/2;
                var halfWidth = width/2;

                // Calculate the largest inSampleSize value that is a power of 2 and
                // keeps both height and width larger than the requested height and width.
                while (((halfHeight/inSampleSize) > requestHeight)
                       && ((halfWidth/inSampleSize) > requestWidth))
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }

        private partial class BitmapDownloaderTask : Android.OS.AsyncTask<string, Java.Lang.Void, Android.Graphics.Bitmap>
        {
            /// <summary>
            /// The view that the finished bitmap is written into.
            /// </summary>
            private readonly ImageView imageViewIntern;

            /// <summary>
            ///     Download an Image.
            /// </summary>
            /// <param name="imageView"></param>
            public BitmapDownloaderTask(ImageView imageView)
            {
                if (imageView == null)
                {
                    throw new ArgumentNullException(nameof(imageView));
                }
                imageViewIntern = imageView;
            }

            public string Url { get; private set; }

            /// <summary>
            /// Runs on a worker thread; only the first parameter is used, and it is kept in Url.
            /// </summary>
            protected override Android.Graphics.Bitmap RunInBackground(params string[] @params)
            {
                if (@params == null)
                {
                    throw new ArgumentNullException(nameof(@params));
                }
                Url = @params[0];
                return DownloadRemoteImage(Url);
            }

            /// <summary>
            /// Returns null when the download or the decoding fails.
            /// </summary>
            private static Android.Graphics.Bitmap DownloadRemoteImage(string url)
            {
                try
                {
                    using (var client = new System.Net.WebClient())
                    {
                        // The whole response is read into a byte array before any decoding starts.
                        var bytes = client.DownloadData(url);
                        return Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, decodingOptions);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            /// <summary>
            /// Runs on the UI thread after the background work; a task flagged as cancelled clears
            /// the view instead of showing the downloaded bitmap.
            /// </summary>
            protected override void OnPostExecute(Android.Graphics.Bitmap bitmap)
            {
                if (IsCancelled)
                {
                    bitmap = null;
                }

                if (imageViewIntern != null)
                {
                    try
                    {
                        imageViewIntern.SetImageBitmap(bitmap);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }

            /// <summary>
            /// Scales a bitmap down proportionally when it is wider than maxWidth and keeps its
            /// size otherwise. For example, 2000x1000 with a maxWidth of 500 gives a scale of 0.25
            /// and a 500x250 result.
            /// </summary>
            private static Android.Graphics.Bitmap ResizedBitmap(Android.Graphics.Bitmap bm, float maxWidth)
            {
                var width = bm.Width;
                var height = bm.Height;
                var scaleWidth = 1f;
                var scaleHeight = 1f;

                if (width > maxWidth)
                {
                    scaleWidth = maxWidth/width;
                    scaleHeight = scaleWidth;
                }

                using (var matrix = new Matrix())
                {
                    matrix.PostScale(scaleWidth, scaleHeight);
                    return Android.Graphics.Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix, false);
                }
            }
        }
    }
}
