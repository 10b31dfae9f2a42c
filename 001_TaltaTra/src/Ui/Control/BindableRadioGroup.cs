namespace TaltaTra.Ui.Control
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using TaltaTra.Ui.Helper;

    using Xamarin.Forms;

    /// <summary>
    ///     Class BindableRadioGroup.
    /// </summary>
    public class BindableRadioGroup : StackLayout
    {
        /// <summary>
        ///     The rads
        /// </summary>
        private List<CustomRadioButton> rads;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BindableRadioGroup" /> class.
        /// </summary>
        public BindableRadioGroup()
        {
            // rads holds the same buttons as Children, so loops can reach the radio buttons
            // without casting every child view.
            this.rads = new List<CustomRadioButton>();
        }

        /// <summary>
        ///     The checked changed
        /// </summary>
        public event EventHandler<Common.Helper.IntegerEventArgs> CheckedChanged;

        /// <summary>
        ///     The items source property
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(
            "ItemsSource", 
            typeof(IEnumerable), 
            typeof(BindableRadioGroup), 
            null, 
            BindingMode.OneWay, 
            null, 
            OnItemsSourceChanged<object>);

        /// <summary>
        ///     The selected index property
        /// </summary>
        public static BindableProperty SelectedIndexProperty = BindableProperty.Create(
            "SelectedIndex", typeof(int), typeof(BindableRadioGroup), 0, BindingMode.TwoWay, null, OnSelectedIndexChanged<object>);

        /// <summary>
        ///     The text size property
        /// </summary>
        public static BindableProperty TextSizeProperty = BindableProperty.Create(
            "TextSize", typeof(int), typeof(BindableRadioGroup), 32, BindingMode.TwoWay, null, OnTextSizeChanged<object>);

        /// <summary>
        ///     Gets or sets the items source.
        /// </summary>
        /// <value>The items source.</value>
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)this.GetValue(ItemsSourceProperty);
            }

            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        ///     Gets or sets the index of the selected.
        /// </summary>
        /// <value>The index of the selected.</value>
        public int SelectedIndex
        {
            get
            {
                return (int)this.GetValue(SelectedIndexProperty);
            }

            set
            {
                this.SetValue(SelectedIndexProperty, value);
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
                return (int)this.GetValue(TextSizeProperty);
            }

            set
            {
                this.SetValue(TextSizeProperty, value);
            }
        }

        /// <summary>
        ///     Called when [items source changed].
        /// </summary>
        /// <typeparam name="TPropertyType">The type of the t property type.</typeparam>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldvalue">The oldvalue.</param>
        /// <param name="newvalue">The newvalue.</param>
        private static void OnItemsSourceChanged<TPropertyType>(
            BindableObject bindable, TPropertyType oldvalue, TPropertyType newvalue)
        {
            // This callback is registered only on ItemsSourceProperty of this class, so bindable
            // is always a BindableRadioGroup.
            var instance = (bindable as BindableRadioGroup);
            // Every rebuild replaces all buttons. rads and Children are cleared together so they
            // stay in step, and a null source leaves the group empty.
            instance.rads.Clear();
            instance.Children.Clear();
            if (newvalue != null)
            {
                
                // ItemId is the item's position in the source. For example, the third item gets id
                // 2. SelectedIndex and the group's CheckedChanged both use these positions.
                var i = 0;
                foreach (var text in (IEnumerable)newvalue)
                {
                    // The label comes from each item's ToString. TextSize is copied here at
                    // creation; later changes reach the buttons through OnTextSizeChanged.
                    var button = new CustomRadioButton {Text = text.ToString(), ItemId = i, TextSize = instance.TextSize};
                    button.CheckedChanged += instance.OnCheckedChanged;
                    instance.rads.Add(button);
                    instance.Children.Add(button);
                    i++;
                }
            }
        }

        /// <summary>
        ///     Called when [checked changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnCheckedChanged(object sender, Common.Helper.BooleanEventArgs e)
        {
            // Only CustomRadioButton instances get this handler, so sender is always one of them.
            var radioButton = sender as CustomRadioButton;
            if (!e.Value)
            {
                var noneChecked = true;

                // se sono in deselezione, e non c'č in altro attivo lo riseleziono
                foreach (var r in this.rads)
                {
                    if (r.Checked)
                    {
                        noneChecked = false;
                        break;
                    }
                }

                if (noneChecked)
                {
                    // Going through the Checked setter re-enters this handler with true, which
                    // unchecks the others and raises the group's CheckedChanged.
                    radioButton.Checked = true;
                }

                return;
            }

            // Checking one button unchecks every other button. Each unchecked button re-enters
            // this handler with false and returns at once, because the sender is still checked.
            foreach (var r in this.rads)
            {
                if (!radioButton.ItemId.Equals(r.ItemId))
                {
                    r.Checked = false;
                }
                else if (this.CheckedChanged != null)
                {
                    // The event sender is the button, not the group. The argument is the button's
                    // position in ItemsSource.
                    this.CheckedChanged(sender, new Common.Helper.IntegerEventArgs(r.ItemId));
                }
            }
        }

        /// <summary>
        ///     Called when [size index changed].
        /// </summary>
        /// <typeparam name="TPropertyType">The type of the t property type.</typeparam>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldvalue">The oldvalue.</param>
        /// <param name="newvalue">The newvalue.</param>
        private static void OnSelectedIndexChanged<TPropertyType>(
            BindableObject bindable, TPropertyType oldvalue, TPropertyType newvalue)
        {
            // -1 means no selection; it changes nothing, and the current button stays checked.
            var value = Convert.ToInt32(newvalue);
            if (value == -1)
            {
                return;
            }

            var instance = (bindable as BindableRadioGroup);
            foreach (var r in instance.rads)
            {
                // Checking the matching button runs OnCheckedChanged, which unchecks the rest and
                // raises CheckedChanged.
                if (r.ItemId == instance.SelectedIndex)
                {
                    r.Checked = true;
                }
            }
        }

        /// <summary>
        ///     Called when [text size changed].
        /// </summary>
        /// <typeparam name="TPropertyType">The type of the t property type.</typeparam>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldvalue">The oldvalue.</param>
        /// <param name="newvalue">The newvalue.</param>
        private static void OnTextSizeChanged<TPropertyType>(
            BindableObject bindable, TPropertyType oldvalue, TPropertyType newvalue)
        {
            var instance = (bindable as BindableRadioGroup);
            // Only buttons that already exist are updated. Buttons built later take TextSize when
            // they are created.
            foreach (var r in instance.rads)
            {
                r.TextSize = Convert.ToInt32(newvalue);
            }
        }
    }
}
