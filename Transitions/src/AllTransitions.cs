/*
 * Keeps a list of transition descriptions read from the XML files in a Transitions folder beside
 * the executing assembly, plus a separate config list whose selected entries mark matching loaded
 * items as selected. The constructor taking a config name deserializes that file into ConfigData.
 * LoadConfig then reads every top-level XML file into Items, copies the selection across by Uid,
 * and loads each DLL in the folder. SaveConfig writes Items back to the config path. Read failures
 * are swallowed, so a missing file or folder leaves a collection empty or null.
 */
namespace WpfClient
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Serialization;

    /// <summary>
    /// All transitions class
    /// </summary>
    public class AllTransitions
    {
        public const string ConfigDefaultName = "Transitions.config";
        /// <summary>
        /// Cache for TransitionsPath; being protected static, a subclass can set it before the
        /// first read to use another folder.
        /// </summary>
        protected static string transitionsPath;
        static public string TransitionsPath
        {
            get
            {
                // Computed once per process with a backslash separator, so an assembly directory X
                // yields X\Transitions\, and config names are appended directly.
                if (transitionsPath == null)
                {
                    string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    transitionsPath = dir + @"\Transitions\";
                }

                return transitionsPath;
            }
        }

        private string m_transitionsConfig;

        [XmlIgnore]
        public string TransitionsConfig
        {
            get { return this.m_transitionsConfig; }
            set { this.m_transitionsConfig = value; }
        }
        public ObservableCollection<TransitionDescription> ConfigData
        {
            get { return this.configData; }
            set { this.configData = value; }
        }
        protected ObservableCollection<TransitionDescription> configData = new ObservableCollection<TransitionDescription>();
        protected ObservableCollection<TransitionDescription> items = new ObservableCollection<TransitionDescription>();

        public AllTransitions()
        {
            
        }
        public AllTransitions(string configName)
        {
            // If the file is missing or unreadable, LoadItems returns null and ConfigData becomes
            // null.
            this.TransitionsConfig = TransitionsPath + configName;

            this.ConfigData = LoadItems(this.TransitionsConfig);
        }
        /// <summary>
        /// TransitionsConfig stays null here and with the parameterless constructor, so it must be
        /// set before SaveConfig.
        /// </summary>
        public AllTransitions(ObservableCollection<TransitionDescription> configData)
        {
            this.ConfigData = configData;
        }

      

        [XmlIgnore]
        public ObservableCollection<TransitionDescription> Items
        {
            get { return this.items; }
        }

        protected void LoadXmlData()
        {
            try
            {
                // An exception anywhere in this block abandons the remaining files and the
                // selection copy without any signal.
                string[] files = Directory.GetFiles(TransitionsPath, "*.xml", SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    ObservableCollection<TransitionDescription> transitions = LoadItems(file);

                    if (transitions != null)
                    {
                        foreach (TransitionDescription trans in transitions)
                            Items.Add(trans);
                    }
                }

                if (ConfigData != null)
                {
                    foreach(var selected in ConfigData)
                    {
                        if (selected.IsSelected)
                        {
                            // Matches on Uid, taking only the first loaded item with that Uid;
                            // selection is only ever set to true, never cleared.
                            var loaded = Items.FirstOrDefault(l => l.Uid == selected.Uid);
                            if (loaded != null)
                                loaded.IsSelected = true;
                        }
                    }
                }

            }
            catch { }            
        }

        public void LoadConfig()
        {
            LoadXmlData();

            try
            {
                string[] files = Directory.GetFiles(TransitionsPath, "*.dll", SearchOption.TopDirectoryOnly);

                foreach (string file in files)
                {
                    // A library that fails to load is skipped, and the libraries after it still load.
                    try
                    {
                        Assembly.LoadFile(file);
                    }
                    catch { }
                }

            }
            catch { }
        }

        /// <summary>
        /// Currently does exactly what LoadConfig does.
        /// </summary>
        public void LoadMinimalConfig()
        {
            LoadConfig();       
        }

        /// <summary>
        /// A failure to write reaches the caller, since the previous file is already gone by then.
        /// </summary>
        public void SaveConfig()
        {
            Stream stream = null;
            // Built for the same runtime type as in LoadItems, so a saved file can be read back by
            // it.
            XmlSerializer xml = new XmlSerializer(this.Items.GetType());

            try
            {
                // File.OpenWrite does not truncate, so deleting first keeps a shorter output from
                // leaving stale trailing bytes of the old file.
                File.Delete(TransitionsConfig);
                stream = File.OpenWrite(TransitionsConfig);
                xml.Serialize(stream, this.Items);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        protected ObservableCollection<TransitionDescription> LoadItems(string filePath)
        {
            Stream stream = null;
            ObservableCollection<TransitionDescription> list = null;
            XmlSerializer xml = new XmlSerializer(this.Items.GetType());

            try
            {

                stream = File.OpenRead(filePath);
                // Yields null if the root element deserializes to another type; thrown exceptions
                // also leave null.
                list = xml.Deserialize(stream) as ObservableCollection<TransitionDescription>;

            }
            catch { }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return list;
        }
    }
}
