/*
 * Places a bitmap on the canvas as a rectangle filled with an ImageBrush of it, sized to the
 * bitmap's width and height at the given location. Serializing stores the bitmap re-encoded as
 * JPEG plus the top-left point. Restoring decodes the bytes and sizes the rectangle from the
 * decoded image again.
 */
using System;
using System.IO;
using System.Linq;
using Common;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Runtime.Serialization;

namespace Annotator
{
    [Serializable()]
    class ImageElement : CommonRectangleShape, ISerializable
    {
        BitmapSource _image;

        public ImageElement(BitmapSource image, Point location)
            : base(null, new ImageBrush(image), new Rect(location, new Size(image.Width, image.Height)))
        {
            // Kept for serializing and for the copies made by BeginMove.
            _image = image;
        }

        protected ImageElement(SerializationInfo info, StreamingContext context)
            : this(BufferToImage((byte[])info.GetValue("image", typeof(byte[]))), 
                   (Point)info.GetValue("location", typeof(Point))) {
                }

        /// <summary>
        /// Used by BeginMove, which assigns the geometry itself.
        /// </summary>
        ImageElement(BitmapSource image)
            : base(null, new ImageBrush(image))
        {
            _image = image;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("image", ImageToBuffer(_image));
            // Only the location is saved; on restore the size follows from the image.
            info.AddValue("location", _geometry.Rect.Location);
        }

        public override IDrawingElement BeginMove()
        {
            RectangleGeometry geom = _geometry.Clone();
            return new ImageElement(_image) { _geometry = geom };
        }

        static BitmapSource BufferToImage(byte[] buffer)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                // OnLoad reads all pixels at once, so the bitmap stays usable after the stream is
                // disposed.
                return BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            }
        }
        static byte[] ImageToBuffer(BitmapSource image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(stream);

                // ToArray copies the encoded bytes out before the stream is disposed.
                return stream.ToArray();
            }
        }
    }
}
