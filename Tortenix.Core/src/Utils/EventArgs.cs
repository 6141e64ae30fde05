using System;

namespace Tortenix.Core.Utils
{
    /// <summary>
    /// Event args.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventArgs"/> class.
        /// </summary>
        /// <param name="value">Value.</param>
        public EventArgs(T value)
        {
            // The value is set only here, so every handler sees the value the event was raised
            // with.
            Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public T Value { get; private set; }
    }
}
