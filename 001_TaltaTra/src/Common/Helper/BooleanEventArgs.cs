namespace TaltaTra.Common.Helper
{
    using System;

    /// <summary>
    /// Boolean event arguments.
    /// </summary>
    public class BooleanEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanEventArgs"/> class.
        /// </summary>
        /// <param name="value">Value.</param>
        public BooleanEventArgs(bool value)
        {
            // The value is fixed at construction; the private setter keeps handlers from altering
            // it.
            this.Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The answer.</value>
        public bool Value { get; private set; }
    }
}
