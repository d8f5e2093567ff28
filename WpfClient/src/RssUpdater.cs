/*
 * Produces ticker elements one at a time from ContentRssInfo entries, each being fixed text or an
 * RSS feed. Feeds are fetched once in the constructor, only for entries with empty Text and a
 * non-empty Link. NextItem walks the entries in a loop and builds each element on the given
 * Dispatcher.
 */
using System;
using RssReader;
using Structures;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Drawing;

namespace WpfClient
{
    public class RssUpdater
    {
        RssReader.RssReader reader;
        bool multiline;
        Dispatcher dispatcher;

        public RssUpdater(ContentRssInfo[] infos, Dispatcher dispatcher, bool multiline)
        {
            reader = new RssReader.RssReader();
            this.infos = infos;
            this.dispatcher = dispatcher;
            this.multiline = multiline;

            foreach(ContentRssInfo info in infos)
            {
                // A failed fetch is logged and leaves rssUpdater null, so the entry is then shown
                // as its empty Text.
                if (info.Text.Length == 0 && info.Link.Length > 0)
                {
                    try
                    {
                        info.rssUpdater = reader.Retrieve(info.Link);
                    }
                    catch (Exception ex)
                    {
                        ClientStatics.logErrors.Add("RSS feed cannot be read: " + info.Link, ex);
                        info.rssUpdater = null;
                    }
                }
            }
        }

        /// <summary>
        /// Multiline gives a wrapping, initially invisible TextBlock with 10-pixel side margins;
        /// otherwise a one-line Label with newlines turned into spaces. Family and point size come
        /// from the System.Drawing font.
        /// </summary>
        FrameworkElement CreateItem(string text, System.Drawing.Color textColor, System.Drawing.Font font)
        {
            if (multiline)
            {
                return (FrameworkElement)dispatcher.Invoke(DispatcherPriority.Background, new Func<object>(() =>
                {
                    return new TextBlock()
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Foreground = new SolidColorBrush(textColor.ToWpfColor()),
                        Margin = new Thickness(10, 0, 10, 0),
                        TextWrapping = TextWrapping.Wrap,
                        Opacity = 0,
                        FontFamily = new System.Windows.Media.FontFamily(font.FontFamily.Name),
                        FontSize = font.SizeInPoints,
                        Text = text
                    };
                }));
            }
            else
            {
                return (FrameworkElement)dispatcher.Invoke(DispatcherPriority.Background, new Func<object>(()
                    => {
                    return new Label()
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Foreground = new SolidColorBrush(textColor.ToWpfColor()),
                        FontFamily = new System.Windows.Media.FontFamily(font.FontFamily.Name),
                        FontSize = font.SizeInPoints,
                        Content = text.Replace('\n', ' ')
                    };
                }));
            }
        }

        ContentRssInfo[] infos;
        int infoId;
        int rssItemId;

        /// <summary>
        /// A text entry yields one element per call; a feed yields one title per call and moves on
        /// after its last item. With [text A, feed of 2 items], calls give A, item 1, item 2, A and
        /// so on; an empty list gives null.
        /// </summary>
        public FrameworkElement NextItem()
        {
            if (infos.Length == 0)
                return null;

            if (infos[infoId].rssUpdater == null)
            {
                FrameworkElement element = CreateItem(infos[infoId].Text, infos[infoId].textColor, infos[infoId].font);

                infoId++;

                if (infos.Length == infoId)
                    infoId = 0;
                  
                return element;
            }

            RssReader.RssFeed feed = (RssReader.RssFeed)infos[infoId].rssUpdater;

            string text = feed.Items[rssItemId].Title;
            System.Drawing.Color textColor = infos[infoId].textColor;
            System.Drawing.Font font = infos[infoId].font;

            rssItemId++;

            if (feed.Items.Count == rssItemId)
            {
                rssItemId = 0;

                infoId++;

                if (infos.Length == infoId)
                    infoId = 0;
            }

            return CreateItem(text, textColor, font);
        }
    }
}
