/*
 * Feeds RSS items into the NewsShower display loop by handing it ready-made elements from an
 * RssUpdater instead of text. GetNextItem fetches and stores the next element and returns an empty
 * string only as a "have item" signal. CreateItem then returns that stored element, so it must
 * follow the matching GetNextItem call.
 */
using System.Windows.Controls;
using Structures;
using System.Windows;
using System.Windows.Threading;

namespace WpfClient
{
    public class RssShower : NewsShower
    {
        protected RssUpdater rssUpdater;
        protected FrameworkElement lastItem;

        public RssShower(ContentRssInfo[] infos)
        {
            InitRss(infos);
        }

        public RssShower(StackPanel panel, ContentRssInfo[] infos)
            : base(panel)
        {
            InitRss(infos);
        }

        /// <summary>
        /// Uses this.panel's dispatcher, so the base constructor must have set panel first.
        /// </summary>
        protected void InitRss(ContentRssInfo[] infos)
        {
            rssUpdater = new RssUpdater(infos, this.panel.Dispatcher, true);
        }

        protected override string GetNextItem()
        {
            lastItem = rssUpdater.NextItem();
            if (lastItem != null)
                return string.Empty;
            else return null;
        }

        protected override FrameworkElement CreateItem(string text)
        {
            // A null text means the updater had no item, so no element is produced.
            if (text == null)
                return null;
            return lastItem;
        }
    }
}
