/*
 * Plays a layer's movie playlist. At load, every content entry of every time zone is turned into
 * cached WPF content in parallel on the thread pool, and entries that fail are dropped from their
 * time zone. At play time, GetNextPlayingContent picks the time zone that covers the current time
 * of day and steps round its entries, or fills the gap before the next non-empty zone with the
 * cached empty entry. Plain media play for their Duration on the inherited timer, while template
 * entries start their template and move on when it raises Completed. WPF elements are built
 * through the panel's dispatcher because the caching work runs off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using TemplateSystem;
using WPFInterop.Interop;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using Color = System.Windows.Media.Color;
using Timer = System.Windows.Forms.Timer;
using Structures;
using System.Drawing;

namespace WpfClient
{
    internal class MovieLayerDispatcher : LayerDispatcher
    {
        /// <summary>
        /// Position in the current time zone's Contents; starting at -1 makes the first increment
        /// select entry 0. It is not reset when one non-empty zone follows another, so the position
        /// carries over and only wraps to 0 once it passes the end.
        /// </summary>
        protected int timeZoneEntryIndex = -1;

        /// <summary>
        /// all non-cached playlist entries. (Playlistentry, TimeZone)
        /// </summary>
        protected class CacheEntryState
        {
            /// <summary>
            /// all non-cached entries of this layer.
            /// </summary>
            public List<KeyValuePair<Structures.TimeZoneInfo, ContentMovieInfo>> NonCachedEntries;
            /// <summary>
            /// Set by CachePlaylistEntry when its work ends, whether it succeeds or fails, so
            /// CacheEntries can wait for every queued item.
            /// </summary>
            public ManualResetEvent ManualResetEvent { get; set; }

            public ContentMovieInfo PlaylistEntry { get; set; }
            /// <summary>
            /// The zone the entry came from, stored with the entry on failure so that CacheEntries
            /// can remove it from that zone.
            /// </summary>
            public Structures.TimeZoneInfo TimeZone { get; set; }

            public void AddNonCachedEntry(ContentMovieInfo entry)
            {
                // Several thread-pool items share one list, so additions are serialised by locking
                // the list itself.
                lock (NonCachedEntries)
                    NonCachedEntries.Add(new KeyValuePair<Structures.TimeZoneInfo, ContentMovieInfo>(TimeZone, entry));
            }
        }

        #region Constructor

        public MovieLayerDispatcher(Layer layer) : base(layer)
        {
        }
        #endregion

        #region Load Next Content

        protected override void GetNextPlayingContent()
        {
            var now = DateTime.Now.TimeOfDay;
            // Both bounds are inclusive, and where ranges overlap the first listed zone wins.
            var timeZone = playInfo.TimeZoneInfos.FirstOrDefault(i => i.TimeFrom <= now && i.TimeTo >= now);
            // if no entries found or time zone is empty check if timezone will start in the near future
            if (timeZone == null || timeZone.Contents.Count == 0)
            {
                // reset time zone entry index
                timeZoneEntryIndex = -1;
                // find timezone that starts the earliest in the future
                var futureentries =
                    playInfo.TimeZoneInfos.Where(i => i.TimeFrom > now && i.Contents.Count > 0);
                // Zones later in the day that have content; if there are none, the layer gets no
                // next entry.
                if (futureentries.Count() == 0)
                {
                    NextPlaying = null;
                    return;
                }
                var earliest = futureentries.Min(i => i.TimeFrom);
                var emptyentry = cache["empty"] as CacheEntry;
                // The shared "empty" cache entry gets a new duration that runs until the earliest
                // future zone starts, e.g. at 09:40 with the next zone starting at 10:00 it plays
                // for 20 minutes.
                emptyentry.ContentInfo = new ContentMovieInfo { MovieType = MovieTypes.Empty, Duration = earliest - DateTime.Now.TimeOfDay };
                NextPlaying = emptyentry;
                return;
            }

            //increment time zone entry index or, if last entry played is out of current time zones, set it to the first entry
            timeZoneEntryIndex++;
            // Wraps round the zone: with three entries the index runs 0, 1, 2, 0. It also goes
            // back to 0 when a new zone has fewer entries than the old position.
            if (timeZoneEntryIndex >= timeZone.Contents.Count)
                timeZoneEntryIndex = 0;
            // The Contents entries themselves are the cache keys, matching how CachePlaylistEntry
            // adds them.
            NextPlaying = cache[timeZone.Contents[timeZoneEntryIndex]] as CacheEntry;
        }

        /// <summary>
        /// Caches every entry of every time zone in parallel and blocks until all of them have
        /// finished.
        /// </summary>
        protected override void CacheEntries()
        {
            var events = new List<ManualResetEvent>();
            // Each layer collects its own failures, so layers caching at the same time keep theirs.
            var nonCachedEntries = new List<KeyValuePair<Structures.TimeZoneInfo, ContentMovieInfo>>();
            CacheEntryState cacheState;
            foreach (var timezone in playInfo.TimeZoneInfos)
            {
                foreach (ContentInfo item in timezone.Contents)
                {
                    try
                    {
                        // Each work item gets its own event but shares this call's failure list,
                        // and it carries the zone it belongs to.
                        cacheState = new CacheEntryState { PlaylistEntry = (ContentMovieInfo)item, ManualResetEvent = new ManualResetEvent(false), TimeZone = timezone, NonCachedEntries = nonCachedEntries };
                        events.Add(cacheState.ManualResetEvent);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(CachePlaylistEntry), cacheState);
                    }
                    catch (Exception ex)
                    {
                        // Only errors while queueing land here, including an item that is not a
                        // ContentMovieInfo, because the cast fails. Such an item gets no event and
                        // stays in its zone.
                        ClientStatics.logErrors.Add("Error while caching movie entry", ex);
                    }

                }
            }

            foreach (var mre in events)
            {
                // Waiting on every event before reading nonCachedEntries means no worker is still
                // adding to it. Each handle is closed once it has been signalled.
                mre.WaitOne();
                mre.Close();
            }
            foreach (var nonCachedEntry in nonCachedEntries)
                playInfo.TimeZoneInfos.First(timeZone => timeZone == nonCachedEntry.Key).Contents.Remove(nonCachedEntry.Value);
            Thread.Sleep(3000);
        }

        /// <summary>
        /// Runs on a thread-pool thread, once for each entry queued by CacheEntries.
        /// </summary>
        protected void CachePlaylistEntry(object state)
        {
            CacheEntryState cacheState = (CacheEntryState)state;
            ContentMovieInfo entry = cacheState.PlaylistEntry; 
            try {

                    CacheEntry cacheEntry = new CacheEntry { ContentInfo = entry };
                    FrameworkElement content = null;
                    switch (entry.MovieType)
                    {
                        case MovieTypes.Image:
                            // Images with the swf extension are hosted as Flash and other images
                            // as pictures. KeepAspect chooses Uniform, which keeps proportions,
                            // over Fill, which fills the layer.
                            if (entry.Extension == "swf")
                                cacheEntry.MediaContent = content = TemplateHelpers.CreateFlash(ClientStatics.UploadPath + entry.HashFileName, entry.KeepAspect ? Stretch.Uniform : Stretch.Fill, panel.Dispatcher);
                            else
                                cacheEntry.MediaContent = content = TemplateHelpers.CreateImage(ClientStatics.UploadPath + entry.HashFileName, entry.KeepAspect ? Stretch.Uniform : Stretch.Fill, panel.Dispatcher);
                            break;
                        case MovieTypes.Video:
                            cacheEntry.MediaContent = content = TemplateHelpers.CreateMovie(ClientStatics.UploadPath + entry.HashFileName, entry.KeepAspect ? Stretch.Uniform : Stretch.Fill, panel.Dispatcher);
                            break;
                        case MovieTypes.WebLink:
                            if (entry.FileName.StartsWith("template://"))
                                content = CreateTemplated(cacheEntry);
                            else
                                panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { content = CreateWebLink(cacheEntry); }));
                            break;
                        // Empty entries have no media, but they still get the empty grid below.
                        case MovieTypes.Empty:
                            break;
                    }
                    // The wrapping grid is built on the dispatcher thread. With KeepAspect its
                    // black background fills the bars that Uniform stretching leaves.
                    panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
                    {
                        Grid gridContent = new Grid { Background = entry.KeepAspect ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Transparent };
                        if (content != null)
                            gridContent.Children.Add(content);
                        cacheEntry.Content = gridContent;
                    }));

                    // All workers share the cache, so additions are serialised on its SyncRoot.
                    lock (cache.SyncRoot)
                        cache.Add(entry, cacheEntry);
               }
               catch (Exception ex)
               {
                   ClientStatics.logErrors.Add("Cannot cache playlist entry", ex);
                   // Recorded so that CacheEntries removes the entry from its time zone.
                   cacheState.AddNonCachedEntry(entry);
               }
            finally { 
                // Set in every case, including failure, so the wait in CacheEntries returns for
                // this entry.
                cacheState.ManualResetEvent.Set();
            }
        }


        private FrameworkElement CreateTemplated(CacheEntry cacheEntry)
        {
            string fileName = (cacheEntry.ContentInfo as ContentMovieInfo).FileName.Substring(11);
            string[] split = fileName.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (split.Length == 0)
                return new Grid();


            Dictionary<string, string> parameters = new Dictionary<string, string>();
            for (int i = 1; i < split.Length; i++)
            {
                string[] args = split[i].Split(new[] { ':' });
                // Only name:value segments with exactly one colon count. A repeated name makes
                // Dictionary.Add throw, which CachePlaylistEntry logs, and the entry is then
                // dropped.
                if (args.Length == 2)
                    parameters.Add(args[0], args[1]);
            }

            Template template = Template.Create(split[0], parameters);

            // Completed drives playback for templates: the next content is shown when the template
            // finishes, not when the timer runs out.
            template.Completed += template_Completed;
            template.Warning += template_Warning;

            template.PrepareEvery = 1800000;
            cacheEntry.Template = template;
            
            try
            {
                // An init failure is only logged. The entry is still cached but has no content,
                // and ChangeToNextContent later passes over it because the template is not
                // initialized.
                template.InitContent(Panel.Dispatcher);
            }
            catch (Exception exception)
            {
                ClientStatics.logErrors.Add("Init template failed", exception);
            }
            return template.IsInitialized ? template.Content : null;
        }

        void template_Warning(object sender, WarningEventArgs e)
        {
            ClientStatics.logErrors.Add(e.Warning, e.Exception);
        }

        void template_Completed(object sender, EventArgs e)
        {
            ChangeContent();
        }

        protected override void ChangeToNextContent(object next)
        {
            // Template entries start their template before the switch. An uninitialized template
            // is skipped by choosing the following entry and changing content again.
            if (NextPlaying.Template != null)
            {
                if (NextPlaying.Template.IsInitialized)
                {
                    NextPlaying.Template.Start();
                    base.ChangeToNextContent(next);
                }
                else
                {
                    GetNextPlayingContent();
                    ChangeContent();
                }
            }
            else
            {
                base.ChangeToNextContent(next);
            }
        }
        #endregion

        #region Create Content

        /// <summary>
        /// Must run on the dispatcher thread, as CachePlaylistEntry calls it through Invoke.
        /// FileName must be an absolute URI or the Uri constructor throws, which makes caching fail
        /// for that entry. The browser is sized to the layer.
        /// </summary>
        private Win32HostRenderer CreateWebLink(CacheEntry e)
        {
            ContentMovieInfo entry = e.ContentInfo as ContentMovieInfo;
            Win32HostRenderer host = new Win32HostRenderer();

            host.ContentControl = new System.Windows.Forms.WebBrowser
            {
                Url = new Uri(entry.FileName),
                ScrollBarsEnabled = false,
                ScriptErrorsSuppressed = true,
                Width = layer.Size.Width,
                Height = layer.Size.Height
            };
            return host;
        }
        #endregion

        #region Timer and Logging

        protected override void LogContentPlayed()
        {
            // Logs the entry's planned Duration, not a measured play time.
            ClientStatics.logContentPlayed.Add(NextPlaying.ContentInfo, layer, (NextPlaying.ContentInfo as ContentMovieInfo).Duration);
        }

        protected override void StartContentTimer()
        {

            // Templates finish by raising Completed, so no timer is started for them.
            if (NextPlaying.Template != null)
                return;

            // The Duration is converted to milliseconds, e.g. 15 seconds gives an interval of
            // 15000.
            timer.Interval = (nextPlaying.ContentInfo as ContentMovieInfo).Duration.TotalMilliseconds;
            timer.Start();
        }
        #endregion
    }
}
