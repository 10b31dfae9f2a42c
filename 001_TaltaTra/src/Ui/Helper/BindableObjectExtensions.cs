namespace TaltaTra.Ui.Helper
{
    using System;

    using Xamarin.Forms;

    /// <summary>
    ///     Class BindableObjectExtensions.
    /// </summary>
    public static class BindableObjectExtensions
    {
        /// <summary>
        ///     Gets the value.
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="bindableObject">The bindable object.</param>
        /// <param name="property">The property.</param>
        /// <returns>Value</returns>
        /// <exception cref="System.ArgumentNullException">bindableObject</exception>
        public static T GetValue<T>(this BindableObject bindableObject, BindableProperty property)
        {
            // An extension call on a null reference still enters this method, so the null check
            // has to be made here.
            if (bindableObject == null)
            {
                throw new ArgumentNullException("bindableObject");
            }

            var value = bindableObject.GetValue(property);

            // This is an unboxing cast, so T must match the stored type exactly; an int property
            // needs int, not long.
            return (T)value;
        }
    }
}
