// Stand-in for the device's camera and gallery (MvvmCross PictureChooser plugin, Android part): the user types
// the path of an image file on standard input and the callback gets a stream of it; an empty line or end of
// input cancels.
using System;
using System.IO;

namespace MvvmCross.Plugin.PictureChooser.Platforms.Android
{
    public class MvxPictureChooserTask : IMvxPictureChooserTask
    {
        public void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled) =>
            Choose("[Camera]", pictureAvailable, assumeCancelled);

        public void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled) =>
            Choose("[Gallery]", pictureAvailable, assumeCancelled);

        static void Choose(string source, Action<Stream> pictureAvailable, Action assumeCancelled)
        {
            Console.Write(source + " Path of the image file (empty = cancel) > ");
            var path = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(path))
            {
                assumeCancelled();
                return;
            }
            using (var stream = File.OpenRead(path.Trim()))
                pictureAvailable(stream);
        }
    }
}
