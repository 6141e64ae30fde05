// Stand-in for the signature pad control (Xamarin.Controls.SignaturePadView): the strokes the user draws are
// kept as point lists (AddStroke is the user's finger) and GetImageStreamAsync draws them into a PNG image.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Xamarin.Controls
{
    /// <summary>
    /// Only Png exists here, while the control's format enum also has Jpeg.
    /// </summary>
    public enum SignatureImageFormat { Png }

    public class SignaturePadView : View
    {
        const int Pen = 1; // stroke half-width in pixels
        readonly List<PointF[]> strokes = new List<PointF[]>();

        public SignaturePadView(Context context) : this(context, null) { }
        public SignaturePadView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string CaptionText { get; set; }
        public string ClearLabelText { get; set; }
        public event EventHandler StrokeCompleted;

        // A stroke drawn through the points; a disabled pad takes none.
        public void AddStroke(params PointF[] points)
        {
            if (!Enabled || points.Length == 0) return;
            strokes.Add(points);
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises no event, unlike the control, which also fires Cleared when the pad is cleared.
        /// </summary>
        public void Clear() => strokes.Clear();

        // Null while blank. Cropped to the strokes, else from the pad's origin; black lines on transparent.
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop, bool keepAspectRatio)
        {
            if (strokes.Count == 0) return Task.FromResult<Stream>(null);
            var all = strokes.SelectMany(s => s).ToArray();
            int x0 = shouldCrop ? (int)all.Min(p => p.X) - Pen : 0, y0 = shouldCrop ? (int)all.Min(p => p.Y) - Pen : 0;
            int w = (int)all.Max(p => p.X) + Pen + 1 - x0, h = (int)all.Max(p => p.Y) + Pen + 1 - y0;
            var rows = new byte[h * (1 + 2 * w)]; // per row: filter 0, then gray+alpha per pixel
            foreach (var s in strokes)
                for (var i = 0; i < s.Length; i++)
                {
                    PointF a = s[Math.Max(i - 1, 0)], b = s[i];
                    var steps = (int)Math.Ceiling(Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y)));
                    for (var t = 0; t <= steps; t++)
                    {
                        var f = steps == 0 ? 1 : (float)t / steps;
                        int cx = (int)Math.Round(a.X + (b.X - a.X) * f) - x0, cy = (int)Math.Round(a.Y + (b.Y - a.Y) * f) - y0;
                        for (var y = cy - Pen; y <= cy + Pen; y++)
                            for (var x = cx - Pen; x <= cx + Pen; x++)
                                if (x >= 0 && y >= 0 && x < w && y < h) rows[y * (1 + 2 * w) + 2 + 2 * x] = 255;
                    }
                }
            return Task.FromResult<Stream>(new MemoryStream(Png(w, h, rows)));
        }

        static byte[] Png(int w, int h, byte[] rows)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8; // bit depth
            header[9] = 4; // gray + alpha
            Chunk(png, "IHDR", header);
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Optimal, true)) z.Write(rows);
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var buf = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
            png.Write(buf);
            png.Write(body);
            BinaryPrimitives.WriteUInt32BigEndian(buf, Crc32(body));
            png.Write(buf);
        }

        static uint Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
