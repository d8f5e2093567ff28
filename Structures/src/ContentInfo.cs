using System;
using System.Xml.Serialization;

namespace Structures
{
    /// <summary>
    /// Provides the basic structure for contents that can be added in the system.
    /// </summary>
    [XmlInclude(typeof(ContentCaptureInfo))]
    [XmlInclude(typeof(ContentMovieInfo))]
    [XmlInclude(typeof(ContentRssInfo))]
    public class ContentInfo : IComparable
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to recreate this type from XML.
        /// </summary>
        public ContentInfo()
        {
        }

        /// <summary>
        /// Returns an enum that defines the type of content
        /// </summary>
        /// <returns>
        /// Enum with type of content
        /// </returns>
        public virtual ContentTypes GetContentType()
        {
            return ContentTypes.Undefined;
        }

        /// <summary>
        /// Returns the content in GUI format
        /// </summary>
        /// <returns>
        /// String containing gui value
        /// </returns>
        public virtual string ToDataGridString()
        {
            return string.Empty;
        }

        #region IComparable Members

        /// <summary>
        /// Compares current object with another object.
        /// </summary>
        /// <param name="obj">Another object to compare to.</param>
        /// <returns>0 for this same object, -1 when the object is not a content info, otherwise 1</returns>
        public virtual int CompareTo(object obj)
        {
            // Null and objects that are not ContentInfo both become null here and take the -1
            // branch.
            ContentInfo info = obj as ContentInfo;

            if (info == null)
                return -1;

            return ReferenceEquals(this, info) ? 0 : 1;
        }

        /// <summary>
        /// Determines if current object is conceptually equal to another object.
        /// </summary>
        /// <param name="obj">Another object to compare to.</param>
        /// <returns>True if equal, otherwise false</returns>
        public override bool Equals(object obj)
        {
            // Equality follows CompareTo, so a derived type must return 0 from CompareTo for
            // matching content; the base version returns 0 only for the same object.
            return (this.CompareTo(obj) == 0);
        }

        /// <summary>
        /// Determines hash code.
        /// </summary>
        /// <returns>
        /// Hash code as integer.
        /// </returns>
        public override int GetHashCode()
        {
            // Uses the object's identity hash rather than anything CompareTo looks at.
            return base.GetHashCode();
        }
        #endregion
    }
}
