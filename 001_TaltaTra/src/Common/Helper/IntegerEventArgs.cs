namespace TaltaTra.Common.Helper
{
    using System;

    /// <summary>
    /// Integer event arguments.
    /// </summary>
    public class IntegerEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerEventArgs"/> class.
        /// </summary>
        /// <param name="value">Value.</param>
        public IntegerEventArgs(int value)
        {
            // Immutable after construction, so every handler of the same event sees the same
            // value.
            this.Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public int Value { get; private set; }
    }
}
