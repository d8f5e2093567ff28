/*
 * Plays one layer's content in its TransitionElement by cycling through cached entries on a timer.
 * The constructor caches a grey "empty" entry, lets the subclass fill the cache through
 * CacheEntries and focuses the player window. Start picks an entry and calls ChangeContent, which
 * stops the old entry's media and showers and swaps the panel content. It then starts the new
 * media and showers after fixed delays, arms a 10-second timer and preselects the next entry;
 * timer_Elapsed repeats this. UI changes go through the panel's Dispatcher, while the waits block
 * the caller or timer thread.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Structures;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Timers;
using Transitionals.Controls;
using TemplateSystem;

namespace WpfClient
{
    public abstract class LayerDispatcher
    {
        public TransitionElement Panel
        {
            get { return panel; }
        }
        protected LayerPlayInfo playInfo;
        protected Layer layer; 
        protected TransitionElement panel;
        protected Structures.TimeZoneInfo currentTimeZone;

        protected CacheEntry nextPlaying;
        protected System.Timers.Timer timer;
        protected Hashtable cache;
        protected bool stopped;

        /// <summary>
        /// One playable unit: the element shown, its media element, the showers started with it and
        /// its content description.
        /// </summary>
        protected class CacheEntry
        {
            protected bool contentMovieInfoInitialized = false;
            protected ContentMovieInfo contentMovieInfo;

            public FrameworkElement MediaContent { get; set; }
            public NewsShower Shower { get; set; }
            public HorizontalShower HorizontalShower { get; set; }
            public ContentInfo ContentInfo { get; set; }


            /// <summary>
            /// Casts ContentInfo on each read; null when it is not a ContentMovieInfo.
            /// </summary>
            public ContentMovieInfo ContentMovieInfo 
            { 
                get 
                {
                    if (!contentMovieInfoInitialized)
                        contentMovieInfo = ContentInfo as ContentMovieInfo; 

                    return contentMovieInfo;
                } 
            }

            public Template Template { get; set; }
            public object Content { get; set; }

            public object Tag { get; set; }
        }

        protected abstract void CacheEntries();

        /// <summary>
        /// Hashtable.Add throws on a duplicate key, so CacheEntries must not add "empty" again.
        /// </summary>
        protected virtual void CacheEmptyContent()
        {
            cache.Add("empty", new CacheEntry()
                {
                    Content = new Grid()
                    {
                        Background = new SolidColorBrush(Color.FromArgb(255, 100, 100, 100))
                    },
                    ContentInfo = new ContentInfo()
                });
        }

        protected CacheEntry PrevPlaying { get; set; }

        /// <summary>
        /// Setting shifts the old value into PrevPlaying, so after ChangeContent preselects,
        /// PrevPlaying is the entry on screen and NextPlaying the one to follow.
        /// </summary>
        protected CacheEntry NextPlaying
        {
            get
            {
                return nextPlaying;
            }
            set
            {
                PrevPlaying = nextPlaying;

                nextPlaying = value;
            }
        }

        /// <summary>
        /// layer.Tag must be a TransitionElement, or the first Dispatcher call throws. CacheEntries
        /// runs on the calling thread after the empty entry exists.
        /// </summary>
        public LayerDispatcher(Layer layer)
        {
            cache = new Hashtable();

            this.layer = layer;

            panel = layer.Tag as TransitionElement;
            
            playInfo = layer.layerplayinfo;

            timer = new System.Timers.Timer();
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            
            panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                => { CacheEmptyContent(); }));

            CacheEntries();

            panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                    =>
                {
                    ClientStatics.PlayerWindow.Focus();
                }));
        }

        /// <summary>
        /// Runs on a thread-pool thread. If the subclass preselected the entry already showing, it
        /// is asked once more before switching.
        /// </summary>
        protected void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            timer.Stop();

            if (NextPlaying == PrevPlaying)
                GetNextPlayingContent();

            ChangeContent();
        }

        public void Start()
        {
            GetNextPlayingContent();

            ChangeContent();
        }

         public void Stop()
         {
             stopped = true;

             timer.Stop();

             timer.Dispose();
         }

         /// <summary>
         /// A TextShower is only faded out, while other showers also stop their timer; each is
         /// followed by a one-second pause before the content changes.
         /// </summary>
         protected void StopOldShowers()
         {
             if (PrevPlaying != null && PrevPlaying.Shower != null)
             {
                 if (PrevPlaying.Shower is TextShower) 
                     PrevPlaying.Shower.HideAll();
                 else
                     PrevPlaying.Shower.Stop();
                 
                 Thread.Sleep(1000);
             }

             if (PrevPlaying != null && PrevPlaying.HorizontalShower != null)
             {
                 PrevPlaying.HorizontalShower.Stop();
                 Thread.Sleep(1000);
             }
         }

         protected void StartNewShowers()
         {
             if (NextPlaying.Shower != null)
             {
                 if (NextPlaying.Shower is TextShower)
                     NextPlaying.Shower.ShowAll();
                 else
                     NextPlaying.Shower.Start();
             }

             if (NextPlaying.HorizontalShower != null)
                 NextPlaying.HorizontalShower.Start();
         }

         protected virtual int StartMoviesAfter 
         { 
             get { return 500; }
         }

         protected virtual int StartShowersAfter
         {
             get { return 1500; }
         }

         /// <summary>
         /// A null choice makes ChangeContent stop the old entry and return; subclasses set
         /// NextPlaying to a cached entry.
         /// </summary>
         protected virtual void GetNextPlayingContent()
         {
             NextPlaying = null;
         }

         protected virtual object GetEmptyContent()
         {
            return ((CacheEntry)cache["empty"]).Content;
         }

         protected virtual void ChangeToEmptyContent()
         {
             Panel empty = GetEmptyContent() as Panel;

             panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                 =>
             {
                 panel.Content = empty;
             }));
         }

        protected virtual void ChangeToNextContent(object next)
        {
         panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                    =>
         {
             panel.Content = next;
         }));
        }

         /// <summary>
         /// Old media and showers stop before the swap, media starts 500 ms after it and showers
         /// 1500 ms later. The timer starts only then, so each entry lasts about 10 s plus these
         /// delays. Returning early, once stopped or with no entry, leaves the timer off.
         /// </summary>
         protected virtual void ChangeContent()
         {
             if (stopped)
                 return;

            if(PrevPlaying != null)
                TemplateSystem.TemplateHelpers.Stop(PrevPlaying.MediaContent, Panel.Dispatcher);

             StopOldShowers();

             object next = NextPlaying == null ? null : NextPlaying.Content;

             if (next == null)
                 return;

             ChangeToNextContent(next);

             Thread.Sleep(StartMoviesAfter);

             TemplateSystem.TemplateHelpers.Play(NextPlaying.MediaContent, Panel.Dispatcher);

             Thread.Sleep(StartShowersAfter);

             StartNewShowers();

             StartContentTimer();

             LogContentPlayed();

             GetNextPlayingContent();

             // Reloads a web page hosted in the preselected entry before it is shown, only if the
             // browser has finished loading; errors are ignored.
             if(NextPlaying != null && NextPlaying.ContentMovieInfo != null && NextPlaying.ContentMovieInfo.MovieType == MovieTypes.WebLink 
                 && !NextPlaying.ContentMovieInfo.FileName.StartsWith("template"))
                 Panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
                     {
                         try
                         {
                             WPFInterop.Interop.Win32HostRenderer win32 = ((Grid)NextPlaying.Content).Children[0] as WPFInterop.Interop.Win32HostRenderer;

                             if (win32 != null)
                             {
                                 System.Windows.Forms.WebBrowser browser = win32.ContentControl as System.Windows.Forms.WebBrowser;

                                 if (browser != null && browser.ReadyState == System.Windows.Forms.WebBrowserReadyState.Complete)
                                     browser.Refresh();
                             }
                         }
                         catch { }
                     } ));
         }

         /// <summary>
         /// Every entry gets the same 10-second interval; any exception from the timer is
         /// swallowed.
         /// </summary>
         protected virtual void StartContentTimer()
         {
             try
             {
                 timer.Interval = 10000;
                 timer.Start();
             }
             catch
             {
             }
         }

         protected virtual void LogContentPlayed()
         {
         }
    }
}
