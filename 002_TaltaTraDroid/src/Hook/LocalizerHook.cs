/*
 * Maps the Android default locale to a .NET CultureInfo.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Interop;
using Java.Util;
using TaltaTra.Platform;
using System.Globalization;

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Hook.LocalizerHook))]
namespace TaltaTra.Droid.Hook
{
    public class LocalizerHook : ILocalizerHook
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            // Java writes a locale as "de_CH", while .NET expects "de-CH", hence the replace.
            var currentCultureName = Java.Util.Locale.Default.ToString().Replace("_", "-");
            try
            {
                return new CultureInfo(currentCultureName);
            }
            catch (CultureNotFoundException)
            {
                // When the full name is unknown, falls back to the first two characters, the
                // language alone: "de-CH" becomes "de".
                var currentLanguage = currentCultureName.Substring(0, 2);
                return new CultureInfo(currentLanguage);
            }
        }
    }
}
