/*
 * Decodes image bytes into a Bitmap and draws it onto a new bitmap of fixed size, scaled to fill
 * the width and centred vertically. The binding Convert always targets 150 by 225 and ignores its
 * parameter; the public overload takes the size from the caller.
 */
using System;
using System.Globalization;
using Android.Graphics;
using AndroidX.Core.Content;
using MvvmCross.Converters;
using MvvmCross;
using Tortenix.Core.Services.Interfaces;

namespace Tortenix.Droid.Converter
{
  /// <summary>
  /// Skaliert das übergebene Bild 
  /// </summary>
  public class ResizeImageByteArrayConverter : MvxValueConverter<byte[], Bitmap>
  {
	protected override Bitmap Convert(byte[] value, Type targetType, object parameter, CultureInfo culture)
	{
	  if (value == null)
	  {
		return null;
	  }
	  Bitmap image = BitmapFactory.DecodeByteArray(value, 0, value.Length);
	  Bitmap scaledImage = ResizeBitmap(image, 150, 225);

	  return scaledImage;
	}
	public Bitmap Convert(byte[] value, int widthToScale, int heightToScale)
	{
	  if (value == null)
	  {
		return null;
	  }
	  Bitmap image = BitmapFactory.DecodeByteArray(value, 0, value.Length);
	  Bitmap scaledImage = ResizeBitmap(image, widthToScale, heightToScale);

	  return scaledImage;
	}

	/// <summary>
	/// Skaliert das angegebene Bild auf die angegebenen Maße
	/// </summary>
	/// <param name="originalImage">Zu skalierendes Bild</param>
	/// <param name="widthToScale">Zielbreite</param>
	/// <param name="heightToScale">Zielhöhe</param>
	/// <returns>Das skalierte Bild</returns>
	private Bitmap ResizeBitmap(Bitmap originalImage, int widthToScale, int heightToScale)
	{
	  Bitmap scaledBitmap = Bitmap.CreateBitmap(widthToScale, heightToScale, Bitmap.Config.Argb8888);

	  float originalWidth = originalImage.Width;
	  float originalHeight = originalImage.Height;
	  Canvas canvas = new Canvas(scaledBitmap);
	  // Scale comes only from the width, so the aspect ratio is kept; e.g. a 300 by 300 source
	  // into 150 by 225 gives scale 0.5, a 150 by 150 image and yTranslation 37.5, leaving equal
	  // bands above and below.
	  float scale = widthToScale / originalWidth;

	  float xTranslation = 0.0f;
	  // A source that is tall relative to its width gets a negative offset and is cropped equally
	  // at top and bottom.
	  float yTranslation = (heightToScale - originalHeight * scale) / 2.0f;

	  Matrix transformation = new Matrix();
	  transformation.PostTranslate(xTranslation, yTranslation);
	  // PreScale applies the scale before the translation, so the offset is measured in target
	  // pixels, not source pixels.
	  transformation.PreScale(scale, scale);

	  Paint paint = new Paint();
	  // Filtering smooths the result when the bitmap is shrunk or enlarged.
	  paint.FilterBitmap = true;

	  canvas.DrawBitmap(originalImage, transformation, paint);

	  return scaledBitmap;
	}

  }
}
