// Stand-in for the camera barcode scanner (ZXing.Mobile.MobileBarcodeScanner): the user types the scanned
// code on standard input; an empty line or end of input is a cancelled scan (null).
using System;
using System.Threading.Tasks;
using Android.App;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(Application app) { }

        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public Task<Result> Scan()
        {
            Console.Write("[Scanner] " + TopText + " Type the scanned code (empty = cancel) > ");
            var code = Console.ReadLine();
            // The format of a typed code is not known: any 1D format.
            return Task.FromResult(string.IsNullOrEmpty(code) ? null : new Result(code, null, null, BarcodeFormat.All_1D));
        }
    }
}
