// Stands in for the FFImageLoading library (Xamarin.FFImageLoading and its Forms part), which no registry here serves.
// Only the members the shared code uses exist: CachedImage behaves as a plain view that holds its source.
namespace FFImageLoading.Forms
{
    using Xamarin.Forms;

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);

        public ImageSource Source
        {
            get { return (ImageSource)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        public Aspect Aspect { get; set; } = Aspect.AspectFit;
    }
}

namespace FFImageLoading.Config
{
    using FFImageLoading.Work;

    public class Configuration
    {
        public int MaxCacheSize { get; set; }

        public bool LoadWithTransparencyChannel { get; set; }

        public bool FadeAnimationEnabled { get; set; }

        public bool FadeAnimationForCachedImages { get; set; }

        public int FadeAnimationDuration { get; set; }

        public bool TransformPlaceholders { get; set; }

        public InterpolationMode DownsampleInterpolationMode { get; set; }

        public int HttpHeadersTimeout { get; set; }

        public int HttpReadTimeout { get; set; }
    }
}

namespace FFImageLoading.Work
{
    public enum InterpolationMode
    {
        Default
    }
}

namespace FFImageLoading.Helpers
{
    using System;

    public interface IMiniLogger
    {
        void Debug(string message);

        void Error(string errorMessage);

        void Error(string errorMessage, Exception ex);
    }
}
