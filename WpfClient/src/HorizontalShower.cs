using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WpfClient
{
	/// <summary>
	/// The class provides in fly animation of panel items.
	/// </summary>
	public class HorizontalShower
	{
		/// <summary>
		/// The target panel.
		/// </summary>
		protected Grid panel;
		/// <summary>
		/// Gets the target panel.
		/// </summary>
		public Grid Panel
		{
			get { return panel; }
		}
		/// <summary>
		/// Speed of animation in <b>Pixels/Sec</b>.
		/// </summary>
		public int Speed { get; set; }
		/// <summary>
		/// Flag to stop animation process.
		/// </summary>
		protected bool stop;
		/// <summary>
		/// Fires when no items.
		/// </summary>
		public event EventHandler ItemsEnded;

		/// <summary>
		/// Creates a new HorizontalShower class instance.
		/// </summary>
		public HorizontalShower()
			: this(new Grid())
		{
		}
		/// <summary>
		/// Creates a new HorizontalShower class instance.
		/// </summary>
		public HorizontalShower(Grid panel)
			: this(panel, 50)
		{
		}
		/// <summary>
		/// Creates a new HorizontalShower class instance.
		/// </summary>
		public HorizontalShower(Grid panel, int speed)
		{
			this.panel = panel;
			Speed = speed;
		}

		private void OnItemsEnded()
		{
			if (ItemsEnded != null)
				ItemsEnded(this, new EventArgs());
		}
		/// <summary>
		/// Starts animation process.
		/// </summary>
		public void Start()
		{
			stop = false;
			NextItem();
		}
		/// <summary>
		/// Stops animation process.
		/// </summary>
		public void Stop()
		{
			stop = true;
		}

		/// <summary>
		/// Creates the attractive effect.
		/// </summary>
		protected void NextItem()
		{
			// Stop only prevents the next item from starting; animations already running still
			// finish.
			if (stop)
				return;
			lock (panel)
				panel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
				{
					var text = GetNextItem();

					// A null text ends the sequence: listeners are notified and no further item is
					// scheduled.
					if (text == null)
					{ // Items ended.

						OnItemsEnded();
						return;
					}

					var item = CreateItem(text);
					// The item starts just past the right edge, so it enters from off screen.
					item.RenderTransform = new TranslateTransform(panel.ActualWidth, 0);
					item.Loaded += delegate
					{
						// Runs after layout so that item.ActualWidth is measured. The item stops
						// with its right edge 20 pixels inside the panel's right edge.
						var incomeMotion = CreateAnimation(panel.ActualWidth, panel.ActualWidth - item.ActualWidth - 20);
						incomeMotion.Completed += delegate
						{
							// Ends at minus the item width, so the item is fully off the left edge
							// before it is removed.
							var exitMotion = CreateAnimation(panel.ActualWidth - item.ActualWidth - 20, -item.ActualWidth);
							exitMotion.Completed += delegate
							{
								panel.Children.Remove(item);
							};
							item.RenderTransform.BeginAnimation(TranslateTransform.XProperty, exitMotion);
							// The next item starts as soon as this one begins leaving, so the two
							// overlap on screen.
							NextItem();
						};
						item.RenderTransform.BeginAnimation(TranslateTransform.XProperty, incomeMotion);
					};
					panel.Children.Add(item);
				});
		}

		/// <summary>
		/// Creates an animation object based on specified parameters.
		/// </summary>
		protected virtual DoubleAnimation CreateAnimation(double from, double to)
		{
			// Duration is distance over speed, so motion runs at Speed pixels per second; for
			// example 300 pixels at 50 gives 6 seconds. A Speed of zero gives an infinite or
			// undefined duration.
			return new DoubleAnimation(from, to, TimeSpan.FromSeconds(Math.Abs(from - to) / Speed));
		}
		/// <summary>
		/// Creates an item to animate.
		/// </summary>
		protected virtual FrameworkElement CreateItem(string text)
		{
			return new Label
			{
				Content = text,
				FontSize = 26,
				FontFamily = new FontFamily("Times New Roman"),
				Height = 40,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Center
			};
		}

		/// <summary>
		/// Returns the next item to create.
		/// </summary>
		protected virtual string GetNextItem()
		{
			return "Test Item Test";
		}
	}
}
