/*
 * Holds a layer's size, location, title, transitions and preview settings for XML serialization,
 * and orders layers by width, then height, then id. The preview colour is written through an
 * integer ARGB property, while Tag and the play info are not serialized.
 */
using System;
using System.Drawing;
using System.Collections;
using WpfClient;
using System.Xml.Serialization;
using System.Globalization;

namespace Structures
{
    public class Layer : IComparable
    {
        public AllTransitions Transitions;
        public Point Location = new Point();
        public Size Size = new Size(100,100);
        public int LayerId;
        public string Title = string.Empty;
        /// <summary>
        /// The XML PreviewColor element holds the packed ARGB integer, and FromArgb restores the
        /// Color when it is read back.
        /// </summary>
        [XmlElement("PreviewColor")]
        public int XmlPreviewColor
        {
            get
            {
                return PreviewColor.ToArgb();
            }
            set
            {
                PreviewColor = Color.FromArgb(value);
            }
        }
        public bool PreviewVisible = true;
        [XmlIgnore]
        public Color PreviewColor = Color.Black;

        [XmlIgnore]
        public object Tag;
        [XmlIgnore]
        public LayerPlayInfo layerplayinfo;

        public override string ToString()
        {
            // An empty title yields a default name, so LayerId 3 gives "Layer 3".
            return Title.Length == 0 ? "Layer " + LayerId : Title;
        }

        public Layer()
        {
        }

        public string ToDataGridString()
        {
            return Size.Width.ToString(CultureInfo.CurrentCulture) + " x " + Size.Height.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null or non-layer input returns -1, placing this layer first. For example, 100x100
        /// against 100x200 ties on width and returns negative at the height step.
        /// </summary>
        public int CompareTo(object obj)
        {
            Layer l = obj as Layer;
            if (l == null)
                return -1;

            int res = Comparer.Default.Compare(this.Size.Width, l.Size.Width);
            if (res != 0)
                return res;
            
            res = Comparer.Default.Compare(this.Size.Height, l.Size.Height);
            if (res != 0)
                return res;
            
            res = Comparer.Default.Compare(this.LayerId, l.LayerId);
            if (res != 0)
                return res;

            return 0;
        }

        /// <summary>
        /// Equality follows CompareTo, so layers with the same size and id are equal whatever their
        /// title or location.
        /// </summary>
        public override bool  Equals(object obj)
        {
            return CompareTo(obj) == 0;
        }

        public override int GetHashCode()
        {
            return LayerId.GetHashCode();
        }   
    }
}
