using System.Drawing;
using System.Xml.Serialization;

namespace Structures
{
    /// <summary>
    /// The first content of an RSS slot: where the tickers run, their background and speed. The
    /// slot's other contents are its tickers.
    /// </summary>
    public class ContentBackgroundInfo : ContentInfo
    {
        public RssPosition RssPosition = RssPosition.Auto;

        [XmlElement("backColor")]
        public int XmlBackColor
        {
            get
            {
                return backColor.ToArgb();
            }
            set
            {
                backColor = Color.FromArgb(value);
            }
        }

        [XmlIgnore]
        public Color backColor = Color.White;

        /// <summary>
        /// Speed of a horizontal ticker in pixels per second.
        /// </summary>
        public int HorizontalSpeed = 50;

        public ContentBackgroundInfo()
        {
        }

        public override ContentTypes GetContentType()
        {
            return ContentTypes.RSS;
        }
    }
}
