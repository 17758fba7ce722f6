using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Common
{
    public static class CursorHelper
    {
        /// <summary>
        /// A cursor showing the rendered element, with its hot spot at hotSpot (element units).
        /// The picture is written as a .cur file holding one PNG image (at most 256x256).
        /// </summary>
        public static Cursor CreateCursor(UIElement element, Vector hotSpot)
        {
            BitmapSource bitmap = BitmapSourceHelper.LoadFromVisual(element);
            var png = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(png);

            var cur = new MemoryStream();
            var writer = new BinaryWriter(cur);
            writer.Write((short)0);       // reserved
            writer.Write((short)2);       // type: cursor
            writer.Write((short)1);       // image count
            writer.Write((byte)bitmap.PixelWidth);   // 256 is written as 0
            writer.Write((byte)bitmap.PixelHeight);
            writer.Write((byte)0);        // colour count
            writer.Write((byte)0);        // reserved
            writer.Write((short)Math.Round(hotSpot.X));
            writer.Write((short)Math.Round(hotSpot.Y));
            writer.Write((int)png.Length);
            writer.Write(22);             // image offset: 6-byte header + 16-byte entry
            png.WriteTo(cur);
            writer.Flush();
            cur.Position = 0;
            return new Cursor(cur);
        }
    }
}
