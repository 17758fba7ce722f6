/*
 * An outlined, unfilled rectangle on CommonRectangleShape, so hit tests react only near its
 * outline. It is saved as its rectangle plus the pen as a XAML string and restored through
 * ParseXaml. BeginMove returns a copy with the same pen and a cloned, unfrozen geometry.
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
    class RectangleShape : CommonRectangleShape, ISerializable
    {
        public RectangleShape(Pen pen)
            : base(pen, null)
        {
            
        }

        /// <summary>
        /// The fill stays null, as in the public constructor.
        /// </summary>
        protected RectangleShape(SerializationInfo info, StreamingContext context)
            : base((Pen)ParseXaml((string)info.GetValue("pen", typeof(string))), 
                   null,
                   (Rect)info.GetValue("rect", typeof(Rect))) {
                   }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("rect", _geometry.Rect);
            info.AddValue("pen", XamlWriter.Save(_pen));
        }

        public override IDrawingElement BeginMove()
        {
            RectangleGeometry geom = _geometry.Clone();
            return new RectangleShape(_pen) { _geometry = geom };
        }

        /// <summary>
        /// Checks every object element in the XAML, throwing SerializationException for a type that
        /// is unresolved or is neither Freezable nor NullExtension, before XamlReader.Parse builds
        /// the object.
        /// </summary>
        internal static object ParseXaml(string xaml)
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
