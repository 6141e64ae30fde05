/*
 * Exposes a selected flag and an event carrying a bool value.
 */
using System;
using Tortenix.Core.Utils;

namespace Tortenix.Core.Helpers
{
	public interface ISelectable
	{
		bool IsSelected { get; set; }

		event EventHandler<EventArgs<bool>> SelectionChanged;
	}
}
