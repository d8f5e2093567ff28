using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TemplateSystem
{
    /// <summary>
    /// Builds the media of playlists and templates on a given dispatcher's thread.
    /// </summary>
    public static class TemplateHelpers
    {
        private static T Invoke<T>(Dispatcher dispatcher, Func<T> create)
        {
            return (T)dispatcher.Invoke(DispatcherPriority.Background, create);
        }

        public static Image CreateImage(string fileName, Stretch stretch, Dispatcher dispatcher)
        {
            return Invoke(dispatcher, () =>
            {
                // Read at once, so the file in Uploads isn't held open.
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(fileName);
                bitmap.EndInit();
                return new Image { Source = bitmap, Stretch = stretch };
            });
        }

        /// <summary>
        /// The movie waits for Play.
        /// </summary>
        public static MediaElement CreateMovie(string fileName, Stretch stretch, Dispatcher dispatcher)
        {
            return Invoke(dispatcher, () => new MediaElement
            {
                Source = new Uri(fileName),
                Stretch = stretch,
                LoadedBehavior = MediaState.Manual,
                UnloadedBehavior = MediaState.Manual
            });
        }

        /// <summary>
        /// Shows the .swf in a Windows Forms WebBrowser; Uniform keeps its aspect, anything else
        /// fills the layer.
        /// </summary>
        public static WindowsFormsHost CreateFlash(string fileName, Stretch stretch, Dispatcher dispatcher)
        {
            string scale = stretch == Stretch.Uniform ? "showall" : "exactfit";
            return Invoke(dispatcher, () => new WindowsFormsHost
            {
                Child = new System.Windows.Forms.WebBrowser
                {
                    ScrollBarsEnabled = false,
                    ScriptErrorsSuppressed = true,
                    DocumentText = "<html><body style=\"margin:0;overflow:hidden\"><embed src=\"" + new Uri(fileName).AbsoluteUri
                        + "\" width=\"100%\" height=\"100%\" scale=\"" + scale + "\"></body></html>"
                }
            });
        }

        /// <summary>
        /// Plays a MediaElement from its start; does nothing for null or any other element.
        /// </summary>
        public static void Play(FrameworkElement element, Dispatcher dispatcher)
        {
            MediaElement movie = element as MediaElement;
            if (movie != null)
                dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    movie.Position = TimeSpan.Zero;
                    movie.Play();
                }));
        }

        /// <summary>
        /// Stops a MediaElement, which returns it to its start; does nothing for null or any other
        /// element.
        /// </summary>
        public static void Stop(FrameworkElement element, Dispatcher dispatcher)
        {
            MediaElement movie = element as MediaElement;
            if (movie != null)
                dispatcher.Invoke(DispatcherPriority.Background, new Action(movie.Stop));
        }
    }
}
