/*
 * A rectangle painted with a brush and no outline, built on CommonRectangleShape. It is saved as
 * its rectangle plus the fill as a XAML string, and restored through ParseXaml. BeginMove hands
 * back a new shape with the same fill and a cloned, unfrozen geometry.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using Common;
using System.Runtime.Serialization;

namespace Annotator
{
    [Serializable()]
    class FilledRectangleShape : CommonRectangleShape, ISerializable
    {
        public FilledRectangleShape(Brush fill)
            : base(null, fill)
        {
            
        }

        /// <summary>
        /// The rectangle comes back directly from the "rect" entry; the fill must pass ParseXaml's
        /// check.
        /// </summary>
        protected FilledRectangleShape(SerializationInfo info, StreamingContext context)
            : base(null, (Brush)ParseXaml((string)info.GetValue("fill", typeof(string))), 
                            (Rect)info.GetValue("rect", typeof(Rect))) {
                            }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("rect", _geometry.Rect);
            info.AddValue("fill", XamlWriter.Save(_fill));
        }

        public override IDrawingElement BeginMove()
        {
            RectangleGeometry geom = _geometry.Clone();
            // The one-argument constructor sets no geometry, so the clone is assigned afterwards.
            return new FilledRectangleShape(_fill) { _geometry = geom };
        }

        /// <summary>
        /// Scans all XAML nodes and throws SerializationException for any object element whose type
        /// is unresolved or is neither Freezable nor NullExtension; only then is the object parsed.
        /// </summary>
        static object ParseXaml(string xaml)
        {
            using (var reader = new System.Xaml.XamlXmlReader(new System.IO.StringReader(xaml), XamlReader.GetWpfSchemaContext()))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == System.Xaml.XamlNodeType.StartObject)
                    {
                        Type type = reader.Type.UnderlyingType;
                        if (type == null || !(typeof(Freezable).IsAssignableFrom(type) || type == typeof(NullExtension)))
                            throw new SerializationException("Unexpected type in XAML: " + reader.Type.Name);
                    }
                }
            }
            return XamlReader.Parse(xaml);
        }
    }
}
