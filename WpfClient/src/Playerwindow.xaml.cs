/*
 * Runs a full-screen player that, once loaded, does all its startup on a background thread. That
 * thread checks two DLLs against SHA-512 digests stored in config.bin and checks the licence. It
 * then sets up the logs, starts the file-receiver and status-sender threads, schedules a daily
 * restart and builds the playback layers from the loaded schedule. Each layer gets a panel in
 * PlayerGrid and, for a supported content type, a dispatcher on its own thread. The startup thread
 * and the receiver thread share dispatchers and ClientStatics.Ssi, so both build or rebuild layers
 * only while holding layersLock.
 */
namespace WpfClient {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Interop;
    using System.Threading;
    using Transitionals;
    using Transitionals.Controls;
    using Structures;
    using TemplateSystem;
    using System.Windows.Forms;
    using Protection;

    public partial class Window1 : Window {
        /// <summary>
        /// Holds one dispatcher per layer with a supported content type. It stays null until the
        /// first InitLayers, and the schedule handler takes null to mean that startup has not yet
        /// built any layers.
        /// </summary>
        private List<LayerDispatcher> dispatchers;
        private readonly object layersLock = new object();

        /// <summary>
        /// Supplies the transitions for layers that have none of their own. It stays null if its
        /// config fails to load.
        /// </summary>
        private AllTransitions allTransitions;

        /// <summary>
        /// Refocuses the window. InitLayers disposes it and creates a new one each time it runs, so
        /// only one timer exists at a time.
        /// </summary>
        private System.Threading.Timer focusTimer;

        /// <summary>
        /// Treats the first 64 bytes of config.bin, the length of a SHA-512 digest, as the expected
        /// hash of Protection.dll. Byte 1 is adjusted before the comparison, and the process exits
        /// with code -1 if config.bin cannot be read or any digest byte differs.
        /// </summary>
        private void CheckProtectionIntegrity()
        {
            byte[] bytes1 = null;
            try
            {
                bytes1 = CommonStatics.SubArray(File.ReadAllBytes(System.Windows.Forms.Application.StartupPath + @"\config.bin"), 0, 64);
            }
            catch
            {
                Environment.Exit(-1);
            }
            bytes1[1] -= (byte)Math.Cos(Math.PI); //+1
            SHA512 sha512 = SHA512.Create();
            string fileName = System.Windows.Forms.Application.StartupPath + @"\Protection.dll";
            byte[] bytes2 = sha512.ComputeHash(File.OpenRead(fileName));
            for (int i = 0; i < bytes2.Length; i++)
                if (bytes2[i] != bytes1[i])
                    Environment.Exit(-1);
        }

        /// <summary>
        /// Works the same way as CheckProtectionIntegrity, but compares bytes 64 to 127 of
        /// config.bin with the hash of Structures.dll.
        /// </summary>
        private void CheckCommonIntegrity()
        {
            byte[] bytes1 = null;
            try
            {
                bytes1 = CommonStatics.SubArray(File.ReadAllBytes(System.Windows.Forms.Application.StartupPath + @"\config.bin"), 64, 64);
            }
            catch
            {
                Environment.Exit(-1);
            }
            bytes1[1] -= (byte)Math.Cos(Math.PI); //+1
            SHA512 sha512 = SHA512.Create();
            string fileName = System.Windows.Forms.Application.StartupPath + @"\Structures.dll";
            byte[] bytes2 = sha512.ComputeHash(File.OpenRead(fileName));
            for (int i = 0; i < bytes2.Length; i++)
                if (bytes2[i] != bytes1[i])
                    Environment.Exit(-1);
        }

        /// <summary>
        /// The constructor only builds the XAML content, and Window_Loaded starts all other setup.
        /// </summary>
        public Window1() {
            InitializeComponent();
        }

        FilesReceiver FilesReceiver { get; set; }

        /// <summary>
        /// Uses two log objects. The persisted history in clientSynchroInfo is loaded, merged with
        /// the small file saved at the last close, pruned with RemoveOlderThan(10) and saved again.
        /// A fresh ClientStatics.logErrors collects this run's entries and is shared with
        /// CommonStatics.
        /// </summary>
        private void InitErrorsLog() {
            ClientStatics.clientSynchroInfo.logErrors = new LogErrors();
            ClientStatics.clientSynchroInfo.logErrors.Load();
            ClientStatics.clientSynchroInfo.logErrors.MergeWithSmall();
            ClientStatics.clientSynchroInfo.logErrors.RemoveOlderThan(10);
            ClientStatics.clientSynchroInfo.logErrors.Save();
            ClientStatics.logErrors = new LogErrors();
            CommonStatics.logErrors = ClientStatics.logErrors;
        }

        /// <summary>
        /// Follows the same load, merge, prune and save pattern as InitErrorsLog, then records
        /// ClientOn in the new run's log before monitoring starts.
        /// </summary>
        private void InitMonitorStatusLog() {
            ClientStatics.clientSynchroInfo.logMonitorStatus = new LogMonitorStatus();
            ClientStatics.clientSynchroInfo.logMonitorStatus.Load();
            ClientStatics.clientSynchroInfo.logMonitorStatus.MergeWithSmall();
            ClientStatics.clientSynchroInfo.logMonitorStatus.RemoveOlderThan(10);
            ClientStatics.clientSynchroInfo.logMonitorStatus.Save();
            ClientStatics.logMonitorStatus = new LogMonitorStatus();
            ClientStatics.logMonitorStatus.LogEvent(Status.ClientOn);
            ClientStatics.logMonitorStatus.Start();
        }

        /// <summary>
        /// Follows the same pattern for the content-played log, with a fresh instance for this run.
        /// </summary>
        private void InitContentPlayedLog() {
            ClientStatics.clientSynchroInfo.logContentPlayed = new LogContentPlayed();
            ClientStatics.clientSynchroInfo.logContentPlayed.Load();
            ClientStatics.clientSynchroInfo.logContentPlayed.MergeWithSmall();
            ClientStatics.clientSynchroInfo.logContentPlayed.RemoveOlderThan(10);
            ClientStatics.clientSynchroInfo.logContentPlayed.Save();
            ClientStatics.logContentPlayed = new LogContentPlayed();
        }

        /// <summary>
        /// Subscribes the handler before the receiver thread starts, so no schedule arrival can be
        /// raised before it is attached.
        /// </summary>
        private void InitFilesReceiver()
        {
            FilesReceiver = new FilesReceiver();
            FilesReceiver.SsiReceived += new EventHandler(FilesReceiver_SsiReceived);
            Thread filesReceiverThread = new Thread(FilesReceiver.Start);
            filesReceiverThread.Start();
        }

        /// <summary>
        /// Raised on the files-receiver thread when a new schedule file arrives. Layers are only
        /// rebuilt when playImmediately is set. They are torn down before Ssi is swapped, so no
        /// dispatcher runs against the new schedule. Before the startup has built its layers, the
        /// startup reads the new file itself.
        /// </summary>
        void FilesReceiver_SsiReceived(object sender, EventArgs e)
        {
            if (CommonStatics.ThirdProtection != 999)
                Close();
            ServerSynchroInfo ssi = new ServerSynchroInfo();
            ssi.Load(ClientStatics.SsiPath);
            if (ssi.playImmediately)
            {
                lock (layersLock)
                {
                    if (dispatchers == null)
                        return;
                    DeInitLayers();
                    ClientStatics.Ssi = ssi;
                    InitLayers();
                }
            }
        }

        /// <summary>
        /// Fills the report sent to the server with the client id, the primary screen size and the
        /// last address that DNS returns for this host. It also adds the upload folder's file names
        /// without extensions, skipping "client", and the capture devices, then starts the sender
        /// at below-normal priority.
        /// </summary>
        private void InitClientSynchroInfo() {
            ClientStatics.clientSynchroInfo.clientId = ClientStatics.ClientId;
            ClientStatics.clientSynchroInfo.width = Screen.PrimaryScreen.Bounds.Width;
            ClientStatics.clientSynchroInfo.height = Screen.PrimaryScreen.Bounds.Height;
            ClientStatics.clientSynchroInfo.IP = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()).Last().ToString();
            if (!Directory.Exists(ClientStatics.UploadPath))
                Directory.CreateDirectory(ClientStatics.UploadPath);
            foreach (string file in Directory.GetFiles(ClientStatics.UploadPath)) {
                int i = file.LastIndexOf('\\');
                int j = file.LastIndexOf('.');
                if (j < i)
                    j = file.Length;
                string fileName = file.Substring(i + 1, j - i - 1);
                if (fileName != "client")
                    ClientStatics.clientSynchroInfo.existingFiles.Add(fileName);
            }
            
            // Loads the device list again here, which overwrites what InitCaptureDevices set
            // earlier in startup.
            AllDevicesInfo allDevicesInfo = new AllDevicesInfo(false);
            allDevicesInfo.Load();
            ClientStatics.clientSynchroInfo.captureDevices = allDevicesInfo.Devices;
            
            ClientSynchroInfoSender sender = new ClientSynchroInfoSender();
            Thread senderThread = new Thread(sender.Start);
            senderThread.Priority = ThreadPriority.BelowNormal;
            senderThread.Start();
        }

        private void InitCaptureDevices() {
            AllDevicesInfo allDevicesInfo = new AllDevicesInfo(false);
            allDevicesInfo.Load();
            ClientStatics.clientSynchroInfo.captureDevices = allDevicesInfo.Devices;
        }

        /// <summary>
        /// A load failure is only logged, leaving allTransitions null, so layers without their own
        /// transitions get a selector with no transitions.
        /// </summary>
        private void InitTransitionsConfig() {
            try {
                allTransitions = new AllTransitions(AllTransitions.ConfigDefaultName);
                allTransitions.LoadMinimalConfig();
            } catch (Exception e) {
                ClientStatics.logErrors.Add("All transitions config could not be loaded", e);
            }
        }

        private void InitRestartTimer() {
            // A thread-pool timer: this runs on the startup thread, which has no message loop.
            System.Timers.Timer restartTimer = new System.Timers.Timer();
            // Milliseconds left until the next 23:59:45, so the daily restart comes just before
            // midnight. For example, at 10:00:00 the interval is 13h59m45s, which is 50,385,000
            // ms; a start after 23:59:45 waits for the next day's.
            double interval = (new TimeSpan(0, 23, 59, 45) - DateTime.Now.TimeOfDay).TotalMilliseconds;
            restartTimer.Interval = interval > 0 ? interval : interval + TimeSpan.FromDays(1).TotalMilliseconds;
            restartTimer.Elapsed += new System.Timers.ElapsedEventHandler(restartTimer_Elapsed);
            restartTimer.Start();
        }

        private void restartTimer_Elapsed(object sender, EventArgs e) {
            ClientStatics.ClientRestart();
        }

        /// <summary>
        /// Runs startup off the UI thread, and every WPF object it creates or changes goes through
        /// Dispatcher.Invoke.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Thread thread = new Thread(() => {
                CheckProtectionIntegrity();
                new global::Protection.Protection().TestCertificate();
                // The message box blocks this thread until it is dismissed, which holds back the
                // rest of startup while it is shown.
                if (ProtectionStatics.daysRemaining <= 15)
                    System.Windows.MessageBox.Show("You are using trial version! " + ProtectionStatics.daysRemaining.ToString() + " days remaining.", "Attention", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                // Moves the cursor to a far-off point so it sits at the screen edge, away from the
                // content.
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point(10000, 10000);
                // This object must exist before the Init*Log calls, which assign their persisted
                // logs into it.
                ClientStatics.clientSynchroInfo = new ClientSynchroInfo();
                InitErrorsLog();
                InitMonitorStatusLog();
                InitContentPlayedLog();
                InitCaptureDevices();
                ClientStatics.LoadClientPack();
                // The receiver starts before the schedule is loaded below, and a schedule arriving
                // in between is handled by the lock and the null check in its handler.
                InitFilesReceiver();
                CommonStatics.LoadServerPack();
                CommonStatics.LoadWebServerPack();
                InitClientSynchroInfo();
                InitRestartTimer();
                // Holding the lock here makes a concurrent schedule event wait. It then finds
                // dispatchers non-null and rebuilds the layers from the newer file.
                lock (layersLock)
                {
                    ClientStatics.LoadSsi();
                    // Set before InitLayers because the focus timer's callback reaches the window
                    // through this property.
                    ClientStatics.PlayerWindow = this;
                    InitTransitionsConfig();
                    TemplateSystem.Template.LoadTemplatesAssemblies();
                    InitLayers();
                }
                CheckCommonIntegrity();
                SecondProtection sp = new SecondProtection();
                sp.TestCertificate();
            });
            thread.Start();
        }

        /// <summary>
        /// Picks the first ClientPlayInfo whose DateFrom to DateTo range includes today. If there
        /// is none, dispatchers is left empty and no focus timer is created. Layers are added in
        /// reverse order, so the first layer becomes the last child of the Grid and is drawn on
        /// top.
        /// </summary>
        private void InitLayers() {
            if (dispatchers != null)
                dispatchers.Clear();
            else
                dispatchers = new List<LayerDispatcher>();
            ClientPlayInfo clientPlayInfo = ClientStatics.Ssi.ClientPlayInfos.FirstOrDefault(i => i.DateFrom <= DateTime.Today && i.DateTo >= DateTime.Today);
            if (clientPlayInfo == null)
                return;
            for (int i = clientPlayInfo.Layers.Count - 1; i >= 0; i--) {
                Layer layer = clientPlayInfo.Layers[i];
                TransitionElement layerPanel = CreateLayerPanel(layer);
                // Storing the panel in the layer's Tag gives the layer's dispatcher a way to reach
                // the panel it draws into.
                layer.Tag = layerPanel;
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => PlayerGrid.Children.Add(layerPanel)));
                layer.layerplayinfo = clientPlayInfo.LayerPlayInfos.FirstOrDefault(info => info.LayerId == layer.LayerId);
                LayerDispatcher dispatcher;
                switch (layer.layerplayinfo.ContentType) {
                    case ContentTypes.Movie:
                        dispatcher = new MovieLayerDispatcher(layer);
                        break;
                    case ContentTypes.RSS:
                        dispatcher = new RssLayerDispatcher(layer);
                        break;
                    case ContentTypes.Capture:
                        dispatcher = new CaptureLayerDispatcher(layer);
                        break;
                    // Any other content type has no dispatcher, so its panel is taken out again.
                    default:
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => PlayerGrid.Children.Remove(layerPanel)));
                        continue;
                }
                dispatchers.Add(dispatcher);
            }
            // Dispatchers start only after every panel has been added, each on its own thread.
            for (int i = 0; i < dispatchers.Count; i++) {
                Thread thread = new Thread(dispatchers[i].Start);
                thread.Start();
            }
            if (focusTimer != null)
                focusTimer.Dispose();
            // The first focus call comes after 10,000 ms, then every 300,000 ms (five minutes), on
            // the UI thread.
            focusTimer = new System.Threading.Timer((obj) => Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => ClientStatics.PlayerWindow.Focus())), null, 10 * 1000, 5 * 60 * 1000);
        }

        /// <summary>
        /// Creates every WPF object through Dispatcher.Invoke because these objects belong to the
        /// UI thread. The layer's own selected transitions take precedence over the global ones,
        /// and each switch lasts one second. Alignment to the top-left makes Margin act as the
        /// layer's X and Y position, with Width and Height taken from the layer's size.
        /// </summary>
        private TransitionElement CreateLayerPanel(Layer layer) {
            RandomTransitionSelector transitionSelector = (RandomTransitionSelector)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Func<object>(() =>
                new RandomTransitionSelector {
                    TransitionDuration = TimeSpan.FromSeconds(1),
                    Transitions = new System.Collections.ObjectModel.ObservableCollection<Transition>()
                }));
            if (layer.Transitions != null) {
                foreach (TransitionDescription transition in layer.Transitions.ConfigData.Where(i => i.IsSelected))
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => transitionSelector.Transitions.Add(transition.CreateTransition())));
            }
            else if (allTransitions != null) {
                foreach (TransitionDescription transition in allTransitions.Items.Where(i => i.IsSelected))
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => transitionSelector.Transitions.Add(transition.CreateTransition())));
            }
            return (TransitionElement)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Func<object>(() =>
                new TransitionElement {
                    Content = new Grid(),
                    TransitionSelector = transitionSelector,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Width = layer.Size.Width,
                    Height = layer.Size.Height,
                    Margin = new Thickness(layer.Location.X, layer.Location.Y, 0, 0)
                }));
        }

        /// <summary>
        /// Must run under layersLock. Each dispatcher is stopped before its panel is removed, and
        /// the list is cleared but kept non-null, so a later schedule event still rebuilds the
        /// layers.
        /// </summary>
        private void DeInitLayers() {
            foreach (var dispatcher in dispatchers) {
                dispatcher.Stop();
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => PlayerGrid.Children.Remove(dispatcher.Panel)));
            }
            dispatchers.Clear();
        }

        /// <summary>
        /// Monitoring is stopped before ClientOff is logged, so that event is the last one recorded.
        /// The small files written here are merged in on the next start. Exit also ends the
        /// receiver and dispatcher threads that are still running.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            FilesReceiver.Stop();
            ClientStatics.logMonitorStatus.Stop();
            ClientStatics.logMonitorStatus.LogEvent(Status.ClientOff);
            ClientStatics.logMonitorStatus.SaveSmall();
            ClientStatics.logContentPlayed.SaveSmall();
            ClientStatics.logErrors.SaveSmall();
            System.Environment.Exit(0);
        }
    }
}
