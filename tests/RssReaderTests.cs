/*
 * Tests RssReader.Retrieve on temporary files. An RSS 2.0 file gives its channel title and its
 * items in document order. A page that is not RSS, or a channel with no item, raises
 * InvalidDataException.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class RssReaderTests
    {
        [Fact]
        public void AFeedFileGivesItsItemsInOrder()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>News</title>"
                    + "<item><title>First</title><link>http://localhost/1</link></item>"
                    + "<item><title>Second</title></item></channel></rss>");

                RssReader.RssFeed feed = new RssReader.RssReader().Retrieve(file);

                Assert.Equal("News", feed.Title);
                Assert.Equal(new[] { "First", "Second" }, feed.Items.Select(i => i.Title).ToArray());
                Assert.Equal("http://localhost/1", feed.Items[0].Link);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Both inputs are expected to throw the same exception type, though only the first is not
        /// RSS at all.
        /// </summary>
        [Theory]
        [InlineData("<html><body>not a feed</body></html>")]
        [InlineData("<rss version=\"2.0\"><channel><title>Empty</title></channel></rss>")]
        public void WhatIsNoFeedWithItemsThrows(string content)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, content);

                Assert.Throws<InvalidDataException>(() => new RssReader.RssReader().Retrieve(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
