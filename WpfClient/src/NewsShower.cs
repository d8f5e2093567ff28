/*
 * Runs a vertical ticker in a StackPanel: items are appended until one reaches the bottom edge.
 * Every 3 seconds the top item fades out, slides up and is removed while new items fill the space.
 * Start fills the panel and starts the timer; ChangeItem raises ItemsEnded and ends the cycle when
 * the panel is empty. Locking on panel keeps ShowAll, HideAll and ChangeItem from interleaving;
 * locking on timer keeps Stop from racing the restart. UI work uses synchronous Dispatcher.Invoke,
 * and the sleeps block the calling thread, not the UI.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Timers;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace WpfClient
{
    public class NewsShower
    {
        protected System.Timers.Timer timer;
        protected StackPanel panel;

        public StackPanel Panel
        {
            get { return panel; }
        }

        public NewsShower() : this(new StackPanel())
        {
        }

        public NewsShower(StackPanel panel)
        {
            this.panel = panel;

            // Each completion of the shared slide animation removes the first child, finishing a
            // ChangeItem step.
            removeFromSceneAnimation.Completed += new EventHandler(removeFromSceneAnimation_Completed);

            timer = new System.Timers.Timer(3000);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }

        private void OnItemsEnded()
        {
            if (ItemsEnded != null)
                ItemsEnded(this, new EventArgs());
        }
        public event EventHandler ItemsEnded;

        /// <summary>
        /// Fills an empty panel, otherwise fades existing items back in 200 ms apart. Invoke is
        /// synchronous, so each lambda reads i before the loop moves on.
        /// </summary>
        public void ShowAll()
        {
            lock (panel)
            {
                int count = PanelChildrenCount;

                if (count == 0)
                {
                    InitItems();
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        panel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => panel.Children[i].BeginAnimation(StackPanel.OpacityProperty, showTextAnimation)));
                        Thread.Sleep(200);
                    }
                }
            }
        }

        public void HideAll()
        {
            lock (panel)
            {
                int count = PanelChildrenCount;

                for (int i = 0; i < count; i++)
                {
                    panel.Dispatcher.Invoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            // The slide completion handler may have removed children since count
                            // was read.
                            if (panel.Children.Count > i)
                                panel.Children[i].BeginAnimation(StackPanel.OpacityProperty, hideTextAnimation, HandoffBehavior.Compose);
                        })
                    );

                    Thread.Sleep(200);
                }
            }
        }

        public void Start()
        {
            if (PanelChildrenCount == 0)
                InitItems();

            stopped = false;
            timer.Start();
        }

        /// <summary>
        /// Items are hidden, not removed, so a later Start or ShowAll reuses them.
        /// </summary>
        public void Stop()
        {
            lock (timer)
            {
                stopped = true;
                timer.Stop();
            }

            Thread.Sleep(300);

            HideAll();
        }

        protected bool stopped;
        protected int numDisplay = 10;
        protected DoubleAnimation showTextAnimation = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(1)));
        protected DoubleAnimation hideTextAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(1)));
        protected ThicknessAnimation removeFromSceneAnimation = new ThicknessAnimation(new Thickness(0, -50, 0, 0), new Duration(TimeSpan.FromSeconds(2)));

        protected int PanelChildrenCount
        {
            get
            {
                return (int)panel.Dispatcher.Invoke(DispatcherPriority.Background, new Func<int>(() 
                    => panel.Children.Count));
            }
        }

        /// <summary>
        /// The restart waits until ChangeItem returns, so about 1.5 s of pauses add to the 3 s
        /// interval. It stays off once items run out or Stop has run.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            timer.Stop();

            if (ChangeItem())
                lock (timer)
                    if (!stopped)
                        timer.Start();
        }

        protected void InitItems()
        {
            FillItemsAtEnd();
        }

        protected void FillItemsAtEnd()
        {
            while (AddItemAtEnd()) 
            { 
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// False when there is no item or the new item's bottom reaches the panel height. With
        /// ActualHeight 400, an item at Y 360 and height 40 gives 400 &lt; 400, false, so filling
        /// stops with that item already added.
        /// </summary>
        protected bool AddItemAtEnd()
        {
            string nextItem = GetNextItem();

            if(nextItem == null)
                return false;

            FrameworkElement element = null;
            panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() 
                =>
            {
                element = CreateItem(nextItem);
                panel.Children.Add(element);
                element.BeginAnimation(StackPanel.OpacityProperty, showTextAnimation);
            }));

            Point point =  (Point)panel.Dispatcher.Invoke(DispatcherPriority.Background, new Func<Point>(() 
                => { return element.TransformToAncestor(panel).Transform(new Point(0, 0)); }));
            
            return (bool)panel.Dispatcher.Invoke(DispatcherPriority.Background, new Func<bool>(()
                => point.Y + element.ActualHeight < panel.ActualHeight));
        }

        /// <summary>
        /// The top item is removed later, in removeFromSceneAnimation_Completed, so FillItemsAtEnd
        /// may measure before it is gone.
        /// </summary>
        protected bool ChangeItem()
        {
            lock (panel)
            {
                if(PanelChildrenCount == 0)
                {
                    OnItemsEnded();
                    return false;
                }

                panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
                    { panel.Children[0].BeginAnimation(StackPanel.OpacityProperty, hideTextAnimation); }));
                Thread.Sleep(500);

                panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
                    { panel.Children[0].BeginAnimation(StackPanel.MarginProperty, removeFromSceneAnimation); }));
                Thread.Sleep(500);
                
                FillItemsAtEnd();
                Thread.Sleep(500);
            }
            return true;
        }

        private void removeFromSceneAnimation_Completed(object sender, EventArgs e)
        {
            panel.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                => { panel.Children.RemoveAt(0); }));

        }

        /// <summary>
        /// Opacity 0 lets showTextAnimation fade the item in.
        /// </summary>
        protected virtual FrameworkElement CreateItem(string text)
        {
            return new Label()
            {
                Content = text,
                FontSize = 26,
                FontFamily = new FontFamily("Times New Roman"),
                Height = 40,
                Opacity = 0
            };
        }

        /// <summary>
        /// Never null, so filling ends only when the panel is full.
        /// </summary>
        protected virtual string GetNextItem()
        {
            return "Test Item Test";
        }
    }
}
