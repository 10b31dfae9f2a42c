namespace TaltaTra.Ui.Control
{
    using System;

    using TaltaTra.Ui.Helper;

    using Xamarin.Forms;

    /// <summary>
    ///     Class CustomRadioButton.
    /// </summary>
    public class CustomRadioButton : View
    {
        /// <summary>
        ///     The checked
        /// </summary>
        public static BindableProperty CheckedProperty = BindableProperty.Create(
            "Checked", typeof(bool), typeof(CustomRadioButton), false, BindingMode.OneWay);

        /// <summary>
        ///     The text
        /// </summary>
        public static BindableProperty TextProperty = BindableProperty.Create(
            "Text", typeof(string), typeof(CustomRadioButton), string.Empty, BindingMode.OneWay);

        /// <summary>
        ///     The text size
        /// </summary>
        public static BindableProperty TextSizeProperty = BindableProperty.Create(
            "TextSize", typeof(int), typeof(CustomRadioButton), 32, BindingMode.OneWay);

        /// <summary>
        ///     The text color property
        /// </summary>
        public static BindableProperty TextColorProperty = BindableProperty.Create(
            "TextColor", typeof(Color), typeof(CustomRadioButton), Color.Black, BindingMode.OneWay);

        /// <summary>
        ///     Gets or sets the item identifier.
        /// </summary>
        /// <value>The item identifier.</value>
        public int ItemId { get; set; }

        /// <summary>
        ///     Occurs when [checked changed].
        /// </summary>
        public EventHandler<Common.Helper.BooleanEventArgs> CheckedChanged { get; set; }

        /// <summary>
        ///     Gets or sets the checked.
        /// </summary>
        /// <value>The checked.</value>
        public bool Checked
        {
            get
            {
                // This uses the generic extension, whose cast needs the stored value to be a bool.
                return this.GetValue<bool>(CheckedProperty);
            }

            set
            {
                // The event fires on every assignment through this setter, even when the value
                // does not change. Setting CheckedProperty directly or through a binding raises no
                // event.
                this.SetValue(CheckedProperty, value);
                // CheckedChanged is a settable delegate property, so assigning it with = replaces
                // every earlier handler; use += to add one. The local copy keeps the null check
                // and the call on the same delegate.
                var check = this.CheckedChanged;
                if (check != null)
                {
                    check(this, new Common.Helper.BooleanEventArgs(value));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return this.GetValue<string>(TextProperty);
            }

            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the color of the text.
        /// </summary>
        /// <value>The color of the text.</value>
        public Color TextColor
        {
            get
            {
                return this.GetValue<Color>(TextColorProperty);
            }

            set
            {
                this.SetValue(TextColorProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the size of the text.
        /// </summary>
        /// <value>The size of the text.</value>
        public int TextSize
        {
            get
            {
                return this.GetValue<int>(TextSizeProperty);
            }

            set
            {
                this.SetValue(TextSizeProperty, value);
            }
        }
    }
}
