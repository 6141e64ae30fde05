/*
 * A ScrollView that re-raises Android's scroll callback as a .NET event, packing the new and
 * previous offsets into a ScrollCoords object. Subscribers to ScrollChanged are called after the
 * base class has handled the scroll.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Tortenix.Core.Utils;
using System;

namespace Tortenix.Droid.Controls
{
  [Android.Runtime.Register("tortenix.droid.controls.CustomScrollView")]
  public class CustomScrollView : ScrollView
  {
	public event EventHandler<EventArgs<ScrollCoords>> ScrollChanged;

	public CustomScrollView(Context context) : base(context)
	{
	}

	public CustomScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
	{
	}

	public CustomScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
	{
	}

	public CustomScrollView(IntPtr intrp, JniHandleOwnership ship) : base(intrp, ship)
	{
	}

	protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
	{
	  base.OnScrollChanged(l, t, oldl, oldt);

	  if (ScrollChanged != null)
	  {
		// l and t are the new horizontal and vertical offsets, oldl and oldt the previous ones;
		// e.g. scrolling down 40 pixels from top 100 gives Top 140 and OldTop 100.
		ScrollChanged.Invoke(this, new EventArgs<ScrollCoords>(new ScrollCoords(l, t, oldl, oldt)));
	  }
	}
  }

  /// <summary>
  /// Holder for the four offsets passed with ScrollChanged.
  /// </summary>
  public class ScrollCoords
  {
	public int Left { get; set; }

	public int Top { get; set; }

	public int OldLeft { get; set; }

	public int OldTop { get; set; }

	public ScrollCoords(int left, int top, int oldLeft, int oldTop)
	{
	  Left = left;
	  Top = top;
	  OldLeft = oldLeft;
	  OldTop = oldTop;
	}
  }
}
