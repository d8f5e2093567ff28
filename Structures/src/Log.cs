using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Structures
{
    /// <summary>
    /// A log kept in a file beside the program, named after the log. The player writes the small
    /// file at close and merges it into the log at the next start.
    /// </summary>
    public class Log
    {
        public List<LogEntry> Entries = new List<LogEntry>();

        private readonly string name;

        public Log(string name)
        {
            this.name = name;
        }

        private string FileName
        {
            get { return Path.Combine(Application.StartupPath, name + ".xml"); }
        }

        private string SmallFileName
        {
            get { return Path.Combine(Application.StartupPath, name + ".small.xml"); }
        }

        protected string LogTempFileName
        {
            get { return Path.Combine(Application.StartupPath, name + ".tmp"); }
        }

        public void Load()
        {
            Load(FileName);
        }

        public void Save()
        {
            Save(FileName);
        }

        public void LoadSmall()
        {
            Load(SmallFileName);
        }

        public void SaveSmall()
        {
            Save(SmallFileName);
        }

        /// <summary>
        /// A missing or unreadable file leaves the log as it is.
        /// </summary>
        public virtual void Load(string FileName)
        {
            Stream fs = null;
            try
            {
                fs = File.OpenRead(FileName);
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                Log log = (Log)serializer.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { XmlResolver = null }));
                this.Entries = log.Entries;
            }
            catch
            {
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Writes the temporary file first and moves it over the log's file, so a failed write
        /// leaves the previous file in place.
        /// </summary>
        public virtual void Save(string FileName)
        {
            Stream fs = null;
            try
            {
                File.Delete(LogTempFileName);
                fs = File.OpenWrite(LogTempFileName);
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(fs, this);
                fs.Close();

                File.Delete(FileName);
                File.Move(LogTempFileName, FileName);
            }
            catch
            {
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Adds the other log's entries whose time this log doesn't hold yet.
        /// </summary>
        public virtual void Merge(Log other)
        {
            foreach (LogEntry entry in other.Entries)
            {
                if (!Entries.Any(i => i.When == entry.When))
                    Entries.Add(entry);
            }
        }

        public virtual void MergeWithSmall()
        {
            Log small = (Log)Activator.CreateInstance(this.GetType());
            small.LoadSmall();
            Merge(small);
        }

        public virtual void RemoveOlderThan(int days)
        {
            DateTime limit = DateTime.Now.AddDays(-days);
            Entries.RemoveAll(entry => entry.When < limit);
        }
    }
}
