using System.Windows;
using System.Windows.Controls;
using Structures;

namespace WpfClient
{
    /// <summary>
    /// Runs the tickers of an RSS slot across the panel on one line each.
    /// </summary>
    public class HorizontalRssShower : HorizontalShower
    {
        protected RssUpdater rssUpdater;
        protected FrameworkElement lastItem;

        public HorizontalRssShower(Grid panel, ContentRssInfo[] infos, int speed)
            : base(panel, speed)
        {
            rssUpdater = new RssUpdater(infos, this.panel.Dispatcher, false);
        }

        protected override string GetNextItem()
        {
            lastItem = rssUpdater.NextItem();
            return lastItem == null ? null : string.Empty;
        }

        /// <summary>
        /// The item was made by the updater in GetNextItem.
        /// </summary>
        protected override FrameworkElement CreateItem(string text)
        {
            return lastItem;
        }
    }
}
