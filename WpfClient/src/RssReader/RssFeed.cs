using System;
using System.Security;
using System.Xml.Serialization;

namespace RssReader
{
    #region Datenstrukturen

    /// <summary>
    /// Every field is kept as the raw string from the feed; no date or number is parsed.
    /// </summary>
    [Serializable]
    public struct RssFeed
    {
        public string Title;
        public string Description;
        public string Link;
        public string Language;                // Feed language (e.g. de-de, en-us)
        public string Copyright;               // Copyright notice
        public string Webmaster;               // Feed manager
        /// <summary>
        /// The feed's own publication date string, not the time it was read.
        /// </summary>
        public string PubDate;                 // Pulication date
        public string LastBuildDate;           // Last update
        public string Category;                // Feed category
        public string Generator;               // Feed generator
        /// <summary>
        /// Time to live: the number of minutes the feed may be cached, as text.
        /// </summary>
        public string Ttl;
        public string Rating;                  // PICS-Rating
        public string Skiphours;               // Hours when the feed won't be updated
        public string Skipdays;                // Days when the feed won't be updated
        public string ManagingEditor;
        /// <summary>
        /// RssItems is the collection of items in this feed.
        /// </summary>
        public RssItems Items;                 // Instance of the RssFeedItem array containing the feed items
        /// <summary>
        /// Set when reading fails; the other fields may then be empty.
        /// </summary>
        public string ErrorMessage;            // shows occured Error Message
    }

    [Serializable]
    public struct RssItem
    {
        public string Title;
        public string Description;
        public string Link;
        public string Author;
        public string Comments;
        /// <summary>
        /// Stored unparsed in RFC 822 form.
        /// </summary>
        public string Pubdate;         // RFC 822,RFC 1123,Mon, 08 Nov 2004 14:45:00 +0100
        public string Guid;
    }

    #endregion

    #region delegaten
    public delegate void RssReaderErrorEventHandler(object sender, RssReaderErrorEventArgs e);
    #endregion
}
