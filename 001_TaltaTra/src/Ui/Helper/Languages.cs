namespace TaltaTra.Ui.Helper
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    using TaltaTra.Common;
    using TaltaTra.Resources;

    /// <summary>
    ///     Class Languages.
    /// </summary>
    internal class Languages : INotifyPropertyChanged
    {
        /// <summary>
        ///     The all languages
        /// </summary>
        private Dictionary<int, string> allLanguages;

        /// <summary>
        ///     The selected index
        /// </summary>
        private int selectedIndex;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Languages" /> class.
        /// </summary>
        internal Languages()
        {
            this.allLanguages = new Dictionary<int, string>();
            // -1 means no language is selected until a caller sets one.
            this.selectedIndex = -1;
            // Runs after the dictionary is created, because LoadData adds to it.
            this.LoadData();
        }

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Gets or sets all languages.
        /// </summary>
        /// <value>All languages.</value>
        public Dictionary<int, string> AllLanguages
        {
            get
            {
                return this.allLanguages;
            }

            // Replacing the dictionary raises PropertyChanged. Adding to it or removing from it
            // does not.
            set
            {
                this.allLanguages = value;
                this.OnPropertyChanged("AllLanguages");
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
                return this.selectedIndex;
            }

            set
            {
                // Assigning the current value raises no event, which avoids loops with two-way
                // bindings.
                if (value == this.selectedIndex)
                {
                    return;
                }

                this.selectedIndex = value;
                this.OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        ///     Cultures for language.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <returns>CultureInfo.</returns>
        internal static CultureInfo CultureForLanguage(Language language)
        {
            if (language == Language.French)
            {
                // Any language other than French or German maps to the English culture.
                return new CultureInfo("fr");
            }

            if (language == Language.German)
            {
                return new CultureInfo("de");
            }

            return new CultureInfo("en");
        }

        /// <summary>
        ///     Languages for culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>Language.</returns>
        /// <exception cref="System.ArgumentNullException">NoCultureInExistence.</exception>
        internal static Language LanguageForCulture(CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            // Only the two-letter language code is compared, so fr-CA and fr-FR both give French.
            // Every other language, including the invariant culture, gives English.
            if (culture.TwoLetterISOLanguageName == "fr")
            {
                return Language.French;
            }

            if (culture.TwoLetterISOLanguageName == "de")
            {
                return Language.German;
            }

            return Language.English;
        }

        /// <summary>
        ///     Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        internal void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local, so a subscriber removed after the check cannot
            // cause a null call.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        ///     Loads the data.
        /// </summary>
        private void LoadData()
        {
            // The keys are 1 French, 2 English, 3 German. Adding a duplicate key throws.
            this.allLanguages.Add(2, GlobalResources.English);
            this.allLanguages.Add(1, GlobalResources.French);
            this.allLanguages.Add(3, GlobalResources.German);
        }
    }
}
