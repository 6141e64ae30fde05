/*
 * An ImageButton whose ImageSource property holds raw image bytes and refreshes the shown picture
 * on each set. Null shows the sign_select_icon drawable; any other bytes are decoded and drawn
 * into a 150 by 225 bitmap.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using AndroidX.Core.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using System;
using Tortenix.Core.Services.Interfaces;
using MvvmCross;

namespace Tortenix.Droid.Controls
{
  [Register("tortenix.droid.controls.CustomSignaturImageButton")]
  public class CustomSignaturImageButton : ImageButton
  {
	private byte[] imageSource;
	public byte[] ImageSource
	{
	  get
	  {
		return imageSource;
	  }

	  set
	  {
		// The field is stored before the image is updated, so the getter returns exactly the bytes
		// last assigned.
		imageSource = value;
		if (value == null)
		{
		  this.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.sign_select_icon));
		}
		else
		{
		  var converter = new Tortenix.Droid.Converter.ResizeImageByteArrayConverter();
		  // The converter scales the image to the 150-pixel width and centres it vertically in 225
		  // pixels, keeping the aspect ratio, so the button gets a bitmap of fixed size.
		  var newValue = converter.Convert(value, 150, 225);
		  this.SetImageBitmap(newValue);
		}
	  }
	}

	public CustomSignaturImageButton(Context context) : base(context)
	{
	}

	public CustomSignaturImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
	{
	}

	public CustomSignaturImageButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
	{
	}

	public CustomSignaturImageButton(IntPtr intrp, JniHandleOwnership ship) : base(intrp, ship)
	{
	}
  }

}
