using System;
using System.Collections.Generic;
using Tortenix.Core.Utils;

namespace Tortenix.Core.Helpers
{
    /// <summary>
    /// Observes a group of <see cref="ISelectable"/> items,
    /// handling the <see cref="ISelectable.SelectionChanged"/> event
    /// and forwarding the number of selected items via the extension's
    /// regular <see cref="SelectionChanged"/> event.
    /// Dispose when not needed anymore.
    /// </summary>
    public class ItemGroupObserver : IDisposable
    {
        /// <summary>
        /// Items.
        /// </summary>
        private List<ISelectable> items;
        /// <summary>
        /// Assigning a list moves the handler from the old items to the new ones. NumSelectedItems
        /// is neither reset nor recounted, so items already selected when attached are not counted.
        /// </summary>
        public List<ISelectable> Items
        {
            get { return items; }
            set
            {
                // Remove event handler from existing items
                if (items != null)
                {
                    foreach (ISelectable item in items)
                    {
                        item.SelectionChanged -= Item_SelectionChanged;
                    }
                }

                // Only items in the list at assignment get the handler. Items added to this list
                // afterwards are not observed.
                items = value;

                // Add new event handler to new items
                if (items != null)
                {
                    foreach (ISelectable item in items)
                    {
                        item.SelectionChanged += Item_SelectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Number of selected items at this moment.
        /// </summary>
        public int NumSelectedItems { get; set; }

        /// <summary>
        /// Event raised whenever an item changes its selection state.
        /// Contains the number of selected items.
        /// </summary>
        public event EventHandler<EventArgs<int>> SelectionChanged;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="items">List of items to observe.</param>
        public ItemGroupObserver(List<ISelectable> items)
        {
            Items = items;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ItemGroupObserver()
        {
            // Starts with an empty list so Dispose and the setter have something to iterate.
            Items = new List<ISelectable>();
        }

        /// <summary>
        /// Handles the <see cref="ISelectable.SelectionChanged"/> event
        /// of the individual items.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void Item_SelectionChanged(object sender, EventArgs<bool> e)
        {
            // Count selected items
            if ((sender as ISelectable).IsSelected)
            {
                // Each event shifts the count by one. The count relies on every event reporting a
                // real change of state and is never checked against the items.
                NumSelectedItems = NumSelectedItems + 1;
            }
            else
            {
                NumSelectedItems = NumSelectedItems - 1;
            }

            // Pass selection change event through
            if (SelectionChanged != null)
                SelectionChanged(this, new EventArgs<int>(NumSelectedItems));
        }

        /// <summary>
        /// Releases used resources.
        /// </summary>
        public void Dispose()
        {
            // Handlers are detached but the list is kept. Assigning Items again after Dispose
            // reattaches them.
            if (items != null)
            {
                // Remove event handler from existing items
                foreach (ISelectable item in items)
                {
                    item.SelectionChanged -= Item_SelectionChanged;
                }
            }
        }
    }
}
