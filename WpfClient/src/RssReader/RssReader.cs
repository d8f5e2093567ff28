/*
 * Reads an RSS 2.0 document from an http or https address, or from a file path, into an RssFeed
 * value. Channel fields are copied by element name, each item element becomes an RssItem, and
 * elements that are missing come back as empty strings. A document with no /rss/channel or no item
 * raises InvalidDataException. Read and parse errors from WebClient, File or XmlDocument reach the
 * caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace RssReader
{
    /// <summary>
    /// The item list of RssFeed, declared as a named class so that it can be marked Serializable.
    /// </summary>
    [Serializable]
    public class RssItems : List<RssItem>
    {
    }

    public class RssReaderErrorEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public RssReaderErrorEventArgs(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Reads RSS 2.0 feeds.
    /// </summary>
    public class RssReader
    {
        /// <summary>
        /// Reads the feed at an http address or a file path. A feed that can't be read, or that has
        /// no items, throws.
        /// </summary>
        public RssFeed Retrieve(string url)
        {
            // With the resolvers set to null, external resources that the document references are
            // not fetched while it loads.
            XmlDocument document = new XmlDocument { XmlResolver = null };
            // Only an http or https prefix, matched in any case, goes to the network; anything
            // else is opened as a file.
            bool web = url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            using (Stream stream = web ? new WebClient().OpenRead(url) : File.OpenRead(url))
                document.Load(XmlReader.Create(stream, new XmlReaderSettings { XmlResolver = null }));

            // Element names are matched case-sensitively and without namespaces, so an RDF-rooted
            // feed has no /rss/channel and is rejected.
            XmlNode channel = document.SelectSingleNode("/rss/channel");
            if (channel == null)
                throw new InvalidDataException("Not an RSS feed: " + url);

            // Elements that hold child elements, such as skipHours, give their joined text, so
            // hours 1 and 2 become "12".
            RssFeed feed = new RssFeed
            {
                Title = Text(channel, "title"),
                Description = Text(channel, "description"),
                Link = Text(channel, "link"),
                Language = Text(channel, "language"),
                Copyright = Text(channel, "copyright"),
                Webmaster = Text(channel, "webMaster"),
                PubDate = Text(channel, "pubDate"),
                LastBuildDate = Text(channel, "lastBuildDate"),
                Category = Text(channel, "category"),
                Generator = Text(channel, "generator"),
                Ttl = Text(channel, "ttl"),
                Rating = Text(channel, "rating"),
                Skiphours = Text(channel, "skipHours"),
                Skipdays = Text(channel, "skipDays"),
                ManagingEditor = Text(channel, "managingEditor"),
                Items = new RssItems()
            };
            foreach (XmlNode item in channel.SelectNodes("item"))
            {
                feed.Items.Add(new RssItem
                {
                    Title = Text(item, "title"),
                    Description = Text(item, "description"),
                    Link = Text(item, "link"),
                    Author = Text(item, "author"),
                    Comments = Text(item, "comments"),
                    Pubdate = Text(item, "pubDate"),
                    Guid = Text(item, "guid")
                });
            }
            // A channel with no items is treated as an error rather than returned.
            if (feed.Items.Count == 0)
                throw new InvalidDataException("The feed has no items: " + url);

            return feed;
        }

        /// <summary>
        /// The text of a child element, empty where it is missing.
        /// </summary>
        private static string Text(XmlNode parent, string name)
        {
            // Only the first matching child counts; a second category element, for example, is
            // ignored.
            XmlNode node = parent.SelectSingleNode(name);
            return node == null ? string.Empty : node.InnerText;
        }
    }
}
