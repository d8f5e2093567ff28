/*
 * Chooses what an RSS layer shows at the current time of day from its time zones, prebuilds the
 * WPF elements for each zone, and times the switch to the next entry. When no zone with content
 * covers the current time, it shows a shared "empty" entry until the earliest later zone starts.
 * Each entry's Tag holds the time of day at which its display ends, and the timer uses that value.
 */
using System.Collections.Generic;
using System.Linq;
using Structures;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using TimeZoneInfo = Structures.TimeZoneInfo;

namespace WpfClient
{
    class RssLayerDispatcher : LayerDispatcher
    {
        public RssLayerDispatcher(Layer layer)
            : base(layer)
        {
        }


        protected override void  GetNextPlayingContent()
        {
            TimeSpan now = DateTime.Now.TimeOfDay;
            // The first zone whose start-to-end range includes now is chosen; zone ends are
            // inclusive.
            TimeZoneInfo firstRss = playInfo.TimeZoneInfos.FirstOrDefault(i => i.TimeFrom <= now && i.TimeTo >= now);

            if (firstRss == null || firstRss.Contents.Count == 0)
            {
                IEnumerable<TimeZoneInfo> nexts = playInfo.TimeZoneInfos.Where(i => 
                    i.TimeFrom > now && 
                    i.Contents.Count > 0);

                if (nexts.Count() == 0)
                {
                    NextPlaying = null;
                    return;
                }

                // Example: if it is 10:00 and the later zones start at 10:30 and 12:00, the empty
                // entry lasts 30 minutes and its Tag is 10:30.
                TimeSpan nextTime = nexts.Min(i => i.TimeFrom);

                // The "empty" cache entry is reused and changed in place, not created here.
                CacheEntry ce = cache["empty"] as CacheEntry;

                ce.ContentInfo = new ContentMovieInfo { 
                    MovieType = MovieTypes.Empty,
                    Duration = nextTime - DateTime.Now.TimeOfDay,
                };

                ce.Tag = nextTime;
                NextPlaying = ce;
            }
            else
                NextPlaying = cache[firstRss.TimeFrom] as CacheEntry;
        }

        protected override void StartContentTimer()
        {
            // Tag is a TimeSpan time of day: TimeTo for RSS entries and the next start for the
            // empty entry. For example, a Tag of 10:30 at 10:00 gives an interval of 1,800,000 ms.
            TimeSpan timeTo = (TimeSpan)NextPlaying.Tag;

            timer.Interval = timeTo.Subtract(DateTime.Now.TimeOfDay).TotalMilliseconds;
            timer.Start();
        }

        protected override void CacheEntries()
        {
            foreach (var timeZone in playInfo.TimeZoneInfos)
            {
                // WPF elements are created on the panel's dispatcher thread. Invoke waits for each
                // zone to be built before it moves to the next one.
                panel.Dispatcher.Invoke(
                        DispatcherPriority.Background,
                        new Action(() =>
                        {
                            CacheTimeZone(timeZone);
                        }));
            }
        }

        private void CacheTimeZone(TimeZoneInfo timeZone)
        {
            // A zone needs a background item first and at least one feed after it. Any other shape
            // is skipped and not cached.
            if (timeZone.Contents.Count < 2)
                return;

            ContentBackgroundInfo back = timeZone.Contents[0] as ContentBackgroundInfo;
            if (back == null)
                return;
            // Every item after the first must be a ContentRssInfo, otherwise Cast throws
            // InvalidCastException.
            ContentRssInfo[] rss = timeZone
                .Contents.Where((i, index) => index > 0)
                .Cast<ContentRssInfo>().ToArray();
            
            CacheEntry ce = new CacheEntry();

            ce.Tag = timeZone.TimeTo;

            // Auto picks the vertical list when the layer is shorter than three lines of the first
            // feed's font. For example, a 20 pt font and a 50-unit height gives 50 < 60, so the
            // list is vertical.
            if (back.RssPosition == RssPosition.Vertical || 
                (back.RssPosition == RssPosition.Auto && layer.Size.Height < 3 * rss[0].font.SizeInPoints))
            {
                StackPanel rssPanel = new StackPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                };

                ce.Shower = new RssShower(rssPanel, rss);

                Grid backpan = new Grid
                {
                    Background = new SolidColorBrush(back.backColor.ToWpfColor()),
                    ClipToBounds = true,
                };

                backpan.Children.Add(rssPanel);

                ce.Content = backpan;
            }
            else
            {
                Grid grid = new Grid
                {
                    Background = new SolidColorBrush(back.backColor.ToWpfColor()),
                    ClipToBounds = true,
                };

                ce.HorizontalShower = new HorizontalRssShower(grid, rss, back.HorizontalSpeed);
                ce.Content = grid;
            }

            cache.Add(timeZone.TimeFrom, ce);
        }
    }
}
