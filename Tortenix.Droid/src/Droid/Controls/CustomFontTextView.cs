/*
 * A plain View, not a TextView, registered under a fixed Java name so layouts can declare it.
 * Every constructor calls Initialize, which is empty, so it adds nothing to the base View.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Tortenix.Droid.Controls
{
  [Android.Runtime.Register("tortenix.droid.controls.CustomFontTextView")]
  public class CustomFontTextView : Android.Views.View
  {
	public CustomFontTextView(Context context) : base(context)
	{
	  Initialize();
	}

	public CustomFontTextView(Context context, IAttributeSet attrs) : base(context, attrs)
	{
	  Initialize();
	}

	public CustomFontTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
	{
		Initialize();
	}

	private void Initialize()
	{
	}
  }
}
