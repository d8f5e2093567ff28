/*
 * Defines the XML-serializable data types for a scheduled playback system and the code that saves
 * and loads them. A ServerSynchroInfo holds one ClientPlayInfo per schedule. Each ClientPlayInfo
 * holds Layers and LayerPlayInfos, and each LayerPlayInfo holds TimeZoneInfos whose Contents are
 * movie, RSS or capture ContentInfo subclasses. ClientSynchroInfo carries a client's state and
 * logs back. LogContentPlayed stores played entries as indexes into its own ContentInfos and
 * Layers lists, so Add, Merge and RemoveOlderThan must keep those indexes consistent. Most
 * persistence deletes the target, writes with XmlSerializer, and on load copies fields from a
 * deserialized temporary into the current instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Management;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Reflection;

using DirectX.Capture;
using DShowNET;
using Microsoft.DirectX.AudioVideoPlayback;
using Structures;

namespace Structures
{
    #region Log Entries
    /// <summary>
    /// The XmlInclude registers LogErrorsEntry so the serializer accepts it among the base log's
    /// entries.
    /// </summary>
    [XmlInclude(typeof(LogErrorsEntry))]
    public class LogErrors : Log
    {
        public LogErrors() : base("LogErrors") { }

        /// <summary>
        /// Each error is stamped with local DateTime.Now together with the caller's title and the
        /// exception.
        /// </summary>
        public void Add(string title, Exception ex)
        {
            this.Entries.Add(new LogErrorsEntry(DateTime.Now, title, ex));
        }
    }
    #endregion

    /// <summary>
    /// Class which holds information necessary to create block layout and synchronize client with server
    /// </summary>
    public class ServerSynchroInfo
    {
        /// <summary>
        /// Info what and when each client should play
        /// </summary>
        public List<ClientPlayInfo> ClientPlayInfos = new List<ClientPlayInfo>();

        public bool playImmediately = false;

        public int keepErrors = 10;
        public int keepPlayed = 10;
        public int keepMonitor = 10;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServerSynchroInfo()
        {
        }

        /// <summary>
        /// Writes this instance as XML to fileName. Any failure is logged and then rethrown wrapped
        /// in an ApplicationException, so callers must handle errors from this method.
        /// </summary>
        public void Save(string fileName)
        {
            Stream fs = null;
            try
            {
                // File.OpenWrite does not truncate an existing file, so deleting first stops a
                // shorter new XML from keeping trailing bytes of the old one; File.Delete does not
                // throw if the file is absent.
                File.Delete(fileName);
                fs = File.OpenWrite(fileName);
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(fs, this);
            }
            catch (Exception ex)
            {
                CommonStatics.logErrors.Add("ServerSynchroInfo -> Save", ex);
                throw new ApplicationException("Error while saving Server synchro information", ex);
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Fills this instance from fileName instead of returning a new object. On any failure the
        /// error is only logged and the current field values are left unchanged.
        /// </summary>
        public void Load(string fileName)
        {
            Stream fs = null;
            try
            {
                fs = File.OpenRead(fileName);
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                // Setting XmlResolver to null stops the reader from resolving external DTDs or
                // entities referenced by the file.
                ServerSynchroInfo ssi = (ServerSynchroInfo)serializer.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { XmlResolver = null }));
                // The deserializer builds a separate object, so each persisted field is copied
                // across one by one; a field added to the class must also be added here or it will
                // not be loaded.
                this.ClientPlayInfos = ssi.ClientPlayInfos;
                this.keepErrors = ssi.keepErrors;
                this.keepMonitor = ssi.keepMonitor;
                this.keepPlayed = ssi.keepPlayed;
                this.playImmediately = ssi.playImmediately;
            }
            catch (Exception ex)
            {
                CommonStatics.logErrors.Add("ServerSynchroInfo -> Load", ex);
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }
    }

    /// <summary>
    /// The XmlInclude attributes let Contents, declared as List&lt;ContentInfo&gt;, hold and
    /// round-trip the four concrete content types.
    /// </summary>
    [XmlInclude(typeof(ContentMovieInfo))]
    [XmlInclude(typeof(ContentRssInfo))]
    [XmlInclude(typeof(ContentBackgroundInfo))]
    [XmlInclude(typeof(ContentCaptureInfo))]
    public class TimeZoneInfo
    {
        #region TimeSpan xml helpers
        /// <summary>
        /// The TimeSpan is carried through this string proxy using TimeSpan.ToString and
        /// TimeSpan.Parse, so 1 hour 30 minutes is written as 01:30:00 and parsed back unchanged.
        /// </summary>
        [XmlElement("TimeFrom", DataType = "duration")]
        public string XmlTimeFrom
        {
            get
            {
                return this.TimeFrom.ToString();
            }
            set
            {
                TimeFrom = TimeSpan.Parse(value);
            }
        }

        [XmlElement("TimeTo", DataType = "duration")]
        public string XmlTimeTo
        {
            get
            {
                return this.TimeTo.ToString();
            }
            set
            {
                TimeTo = TimeSpan.Parse(value);
            }
        }
        #endregion

        /// <summary>
        /// The defaults cover a whole day, 00:00:00 to 23:59:59, so a new time zone applies at any
        /// time until it is narrowed.
        /// </summary>
        [XmlIgnore]
        public TimeSpan TimeFrom = new TimeSpan(0);
        [XmlIgnore]
        public TimeSpan TimeTo = new TimeSpan(23, 59, 59);

        public List<ContentInfo> Contents = new List<ContentInfo>();

        public TimeZoneInfo()
        {
        }

        /// <summary>
        /// Writes only the Contents list, passing the concrete content types explicitly because the
        /// list is typed by the base class. Errors are shown in a message box and not rethrown.
        /// </summary>
        public void SaveContents(string fileName)
        {
            Stream fs = null;
            try
            {
                File.Delete(fileName);
                fs = File.OpenWrite(fileName);
                XmlSerializer serializer = new XmlSerializer(this.Contents.GetType(),
                    new Type[] {typeof(ContentCaptureInfo), typeof(ContentMovieInfo), typeof(ContentRssInfo), typeof(ContentBackgroundInfo) });

                serializer.Serialize(fs, this.Contents);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occured while trying to save contents: " + ex.Message);
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Replaces Contents from fileName only when the file matches the content type the caller
        /// expects for the layer; on a mismatch or an error the current Contents are kept and a
        /// message box is shown.
        /// </summary>
        public void LoadContents(string fileName, ContentTypes ContentType)
        {
            Stream fs = null;
            try
            {
                fs = File.OpenRead(fileName);
                XmlSerializer serializer = new XmlSerializer(this.Contents.GetType(), 
                    new Type[] {typeof(ContentCaptureInfo), typeof(ContentMovieInfo), typeof(ContentRssInfo), typeof(ContentBackgroundInfo) });

                List<ContentInfo> tmpContent = (List<ContentInfo>)serializer.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { XmlResolver = null }));
                // Only the first element's type is checked. An empty list is always accepted, so
                // loading a file with zero items clears Contents.
                if (tmpContent.Count == 0 || tmpContent[0].GetContentType() == ContentType)
                    Contents = tmpContent;
                else
                {
                    MessageBox.Show("Incorrect content type found in file! Please check selected content type for this layer!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occures while trying to load contents: " + ex.Message);
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Shows the range as two culture-formatted times joined by " - ", for example the default
        /// zone shows 00:00:00 - 23:59:59 in the form CommonStatics produces.
        /// </summary>
        public override string ToString()
        {
            return CommonStatics.ToCultureString(this.TimeFrom) + " - " + CommonStatics.ToCultureString(this.TimeTo);
        }
    }

    #region ContentMovieInfo : ContentInfo
    /// <summary>
    /// Describes one video, audio or web item, or an empty placeholder, together with how long it
    /// plays. The video and webBrowser fields hold runtime players and are not serialized.
    /// </summary>
    public class ContentMovieInfo : ContentInfo
    {
        #region TimeSpan xml helpers
        /// <summary>
        /// Duration is persisted through this string in the same ToString and Parse form used by
        /// TimeZoneInfo.
        /// </summary>
        [XmlElement("Duration", DataType = "duration")]
        public string XmlDuration
        {
            get
            {
                return this.Duration.ToString();
            }
            set
            {
                Duration = TimeSpan.Parse(value);
            }
        }
        #endregion

        [XmlIgnore]
        public TimeSpan Duration;

        public MovieTypes MovieType = MovieTypes.Video;

        public string FileName;
        /// <summary>
        /// An empty HashFileName makes CompareTo fall back to comparing FileName.
        /// </summary>
        public string HashFileName = string.Empty;

        public bool PlaySound;
        public bool KeepAspect;

        /// <summary>
        /// Instance of DirectX player for video playback
        /// </summary>
        [XmlIgnore]
        public Video video;

        /// <summary>
        /// Instance of WebBrowser for web playback
        /// </summary>
        [XmlIgnore]
        public System.Windows.Forms.WebBrowser webBrowser;

        /// <summary>
        /// Constructor
        /// </summary>
        public ContentMovieInfo()
        {
        }

        /// <summary>
        /// File extension exposed for easy access during switch...case statements
        /// </summary>
        [XmlIgnore]
        public string Extension
        {
            // Returns the text after the last dot without the dot. For example, C:\clips\intro.avi
            // gives avi. A name with no dot makes LastIndexOf return -1, so the whole FileName is
            // returned, and web links always give http.
            get
            {
                if (MovieType == MovieTypes.WebLink) return "http";
                else return FileName.Substring(FileName.LastIndexOf(".", StringComparison.InvariantCulture) + 1);
            }
        }

        /// <summary>
        /// Create instance of ContentMovieInfo given FileName and MovieType
        /// </summary>
        /// <param name="FileName">File path of file to play</param>
        /// <param name="MovieType">Indicates whether FileName is video, music or web url</param>
        public ContentMovieInfo(string FileName, MovieTypes MovieType)
        {
            this.MovieType = MovieType;

            this.FileName = FileName;
            // Only videos are opened to read their length. The Video instance is created without
            // autoplay and disposed by the using block. Its duration in seconds is rounded up, so
            // 12.3 seconds becomes 13 seconds.
            if (MovieType == MovieTypes.Video)
            {
                using (Video tmp = new Video(FileName, false))
                    Duration = new TimeSpan(0, 0, (int)Math.Ceiling(tmp.Duration));
            }
            else
            {
                Duration = new TimeSpan(0, 0, 30); // length cannot be determined, so assume 30 seconds
            }
        }

        /// <summary>
        /// Create empty background movie info with given duration
        /// </summary>
        /// <param name="Duration">Created background duration</param>
        /// <returns>instance of ContentInfo class</returns>
        public static ContentMovieInfo EmptyMovie(TimeSpan Duration)
        {
            // FileName stays null on an empty movie. ToString checks for Empty before touching
            // FileName, but ToDataGridString and CompareTo read FileName directly.
            ContentMovieInfo emptyMovie = new ContentMovieInfo();

            emptyMovie.Duration = Duration;
            emptyMovie.MovieType = MovieTypes.Empty;

            return emptyMovie;
        }
        
        /// <summary>
        /// Overrided interface implementation to get movie content type
        /// </summary>
        /// <returns>enum type ({enum ContentTypes})</returns>
        public override ContentTypes GetContentType()
        {
            return ContentTypes.Movie;
        }
        
        /// <summary>
        /// Overrided method to get content info as string
        /// </summary>
        /// <returns>string containing relavant content information</returns>
        public override string ToString()
        {
            if (MovieType == MovieTypes.Empty)
            {
                return "Empty";
            }
            else return FileName;
        }

        /// <summary>
        /// Overrided method to get content as string for display into DataGrid
        /// </summary>
        /// <returns>preformatted string</returns>
        public override string ToDataGridString()
        {
            // Shows the part after the last backslash followed by the full path, so
            // C:\clips\intro.avi becomes intro.avi (C:\clips\intro.avi). FileName must not be null
            // here.
            return FileName.Substring(FileName.LastIndexOf('\\') + 1) + " (" + this.FileName + ")";
        }

        /// <summary>
        /// Overrided interface implementation to compare infos
        /// </summary>
        /// <param name="obj">Must be oject of type ContentMovieInfo</param>
        /// <returns>
        /// 	<para>0 : objects are the same</para>
        ///     <para>>0 : object 1 is greater than object 2</para>
        ///     <para>less than 0 : object 1 is less than object 2</para>
        /// </returns>
        public override int CompareTo(object obj)
        {
            // Any object that is not a ContentMovieInfo, including null, compares as less than
            // this one.
            var cmp = obj as ContentMovieInfo;
            if (cmp == null)
                return -1;
            // Web links are ordered by their URL. File items are ordered by HashFileName when this
            // instance has one, so two copies of the same file at different paths compare equal;
            // otherwise they are ordered by path.
            if (MovieType == MovieTypes.WebLink)
                return Comparer.Default.Compare(FileName, cmp.FileName);
            else if (HashFileName.Length > 0)
                return Comparer.Default.Compare(HashFileName, cmp.HashFileName);
            else
                return Comparer.Default.Compare(FileName, cmp.FileName);
        }
    }
    #endregion

    #region Capture Device Info
    /// <summary>
    /// The XmlInclude attributes let lists typed as CaptureDeviceInfo carry video and audio device
    /// entries.
    /// </summary>
    [XmlInclude(typeof(VideoDeviceInfo))]
    [XmlInclude(typeof(AudioDeviceInfo))]
    public class CaptureDeviceInfo
    {
        public string deviceName = String.Empty;
        public string deviceMonikerString = String.Empty;
        public string[] audioSources;

        public CaptureDeviceInfo()
        {
        }

        /// <summary>
        /// The device name is what list controls display for this object.
        /// </summary>
        public override string ToString()
        {
            return deviceName;
        }
    }

    public class VideoDeviceInfo : CaptureDeviceInfo
    {
        public VideoCapabilities videoCapabilities;
        public String[] videoSources;
        public bool hasTuner;

        public VideoDeviceInfo()
            : base()
        {
        }
    }

    public class AudioDeviceInfo : CaptureDeviceInfo
    {
        public AudioCapabilities audioCapabilities;

        public AudioDeviceInfo()
            : base()
        {
        }
    }
    #endregion

    #region LayerPlayInfo
    /// <summary>
    /// Holds a layer's schedule. LayerId is persisted, while layer and Tag are runtime-only and
    /// must be re-linked after loading, as ClientPlayInfo.LoadLayerPlayInfos does by matching
    /// LayerId.
    /// </summary>
    public class LayerPlayInfo
    {
        public int LayerId;
        [XmlIgnore]
        public Layer layer;

        [XmlIgnore]
        public object Tag;

        public ContentTypes ContentType = ContentTypes.Movie;

        public List<TimeZoneInfo> TimeZoneInfos = new List<TimeZoneInfo>();
    }
    #endregion

    #region LogContentPlayedEntry : LogEntry
    /// <summary>
    /// Records one play event. ContentIndex and LayerIndex point into the ContentInfos and Layers
    /// lists of the owning LogContentPlayed, so they stay valid only while those lists and the
    /// indexes are kept in step.
    /// </summary>
    public class LogContentPlayedEntry : LogEntry
    {
        private int contentIndex;
        private int layerIndex;

        #region TimeSpan xml helpers
        [XmlIgnore]
        TimeSpan duration;
        [XmlIgnore]
        public TimeSpan Duration
        {
            get { return this.duration; }
            set { this.duration = value; }
        }

        /// <summary>
        /// The duration is stored under the XML element name duration through this string proxy,
        /// using TimeSpan.ToString and Parse.
        /// </summary>
        [XmlElement("duration", DataType = "duration")]
        public string XmlDuration
        {
            get
            {
                return this.duration.ToString();
            }
            set
            {
                this.duration = TimeSpan.Parse(value);
            }
        }
        #endregion

        /// <summary>
        /// Resolves the stored index through contentInfos. Neither constructor here sets
        /// contentInfos or layers, so a caller must assign them before reading Content or Layer.
        /// </summary>
        [XmlIgnore]
        public string Content
        {
            get
            {
                return contentInfos[this.contentIndex].ToDataGridString();
            }
        }
        [XmlIgnore]
        public string Layer
        {
            get
            {
                return layers[this.layerIndex].ToDataGridString();
            }
        }

        public int ContentIndex
        {
            get { return this.contentIndex; }
            set { this.contentIndex = value; }
        }

        public int LayerIndex
        {
            get { return this.layerIndex; }
            set { this.layerIndex = value; }
        }

        /// <summary>
        /// These runtime lookups are not serialized. They are expected to reference the owning
        /// log's lists.
        /// </summary>
        [XmlIgnore] public List<ContentInfo> contentInfos;
        [XmlIgnore] public List<Layer> layers;

        /// <summary>
        /// Builds an entry from indexes that the caller has already obtained from the owning log's
        /// lists.
        /// </summary>
        public LogContentPlayedEntry(DateTime when, int contentIndex, int layerIndex, TimeSpan duration)
            : base(when)
        {
            this.contentIndex = contentIndex;
            this.layerIndex = layerIndex;
            this.duration = duration;
        }

        /// <summary>
        /// The parameterless constructor is needed by XmlSerializer.
        /// </summary>
        public LogContentPlayedEntry()
        {
        }
    }
    #endregion

    #region LogContentPlayed : Log
    /// <summary>
    /// The XmlInclude attribute lets the inherited Entries list round-trip LogContentPlayedEntry
    /// items.
    /// </summary>
    [XmlInclude(typeof(LogContentPlayedEntry))]
    public class LogContentPlayed : Log
    {
        /// <summary>
        /// These lists are shared lookup tables. Each distinct content or layer is stored once, and
        /// entries refer to it by position.
        /// </summary>
        public List<ContentInfo> ContentInfos = new List<ContentInfo>();
        public List<Layer> Layers = new List<Layer>();

        /// <summary>
        /// The serializer is shared by all instances and built on the first Save.
        /// </summary>
        private static XmlSerializer saveSerializer;

        public LogContentPlayed() : base("LogContentPlayed") { }

        /// <summary>
        /// Reuses an existing slot when IndexOf finds an equal item and appends otherwise. For
        /// example, the first play of X on layer L into empty lists records indexes 0 and 0, and a
        /// later play of X reuses index 0.
        /// </summary>
        public void Add(ContentInfo content, Layer layer, TimeSpan duration)
        {
            int indexContent = ContentInfos.IndexOf(content);
            int indexLayer= Layers.IndexOf(layer);
            if (indexContent == -1)
            {
                indexContent = ContentInfos.Count;
                ContentInfos.Add(content);
            }
            if (indexLayer == -1)
            {
                indexLayer = Layers.Count;
                Layers.Add(layer);
            }

            Entries.Add(new LogContentPlayedEntry(DateTime.Now, indexContent, indexLayer, duration));
        }

        /// <summary>
        /// Folds another played-log into this one. Its contents and layers are mapped to positions
        /// in this log's lists, adding any that are missing. Its entries are then moved in with
        /// their indexes rewritten. Input that is not a LogContentPlayed is ignored.
        /// </summary>
        public override void Merge(Log other)
        {
            LogContentPlayed otherLContPlayed = other as LogContentPlayed;
            if (otherLContPlayed == null) return;

            // newContentIndexes[i] is the position in this log of the other log's content i. For
            // example, if the other log holds [B, C] and this one holds [A, B], the map is [1, 2]
            // after C is appended.
            int[] newContentIndexes = new int[otherLContPlayed.ContentInfos.Count];
            for (int i = 0; i < otherLContPlayed.ContentInfos.Count; i++)
            {
                newContentIndexes[i] = ContentInfos.IndexOf(otherLContPlayed.ContentInfos[i]);
                if (newContentIndexes[i] == -1)
                {
                    newContentIndexes[i] = ContentInfos.Count;
                    ContentInfos.Add(otherLContPlayed.ContentInfos[i]);
                }
            }

            int[] newLayerIndexes = new int[otherLContPlayed.Layers.Count];
            for (int i = 0; i < otherLContPlayed.Layers.Count; i++)
            {
                newLayerIndexes[i] = Layers.IndexOf(otherLContPlayed.Layers[i]);
                if (newLayerIndexes[i] == -1)
                {
                    newLayerIndexes[i] = Layers.Count;
                    Layers.Add(otherLContPlayed.Layers[i]);
                }
            }

            // An entry is skipped when this log already has one with exactly the same When. Added
            // entries are the other log's own objects, changed in place, so the other log must not
            // be used afterwards.
            foreach (LogContentPlayedEntry entry in otherLContPlayed.Entries)
            {
                // check whether entry with same date allready exists
                if (Entries.Where(i => i.When == entry.When).Count() == 0)
                {
                    entry.ContentIndex = newContentIndexes[entry.ContentIndex];
                    entry.LayerIndex = newLayerIndexes[entry.LayerIndex];
                    Entries.Add(entry);
                }
            }
        }

        /// <summary>
        /// Loads a fresh log through LoadSmall and merges it into this one, so duplicates are
        /// dropped by the When check in Merge.
        /// </summary>
        public override void MergeWithSmall()
        {
            LogContentPlayed lc_small = new LogContentPlayed();
            lc_small.LoadSmall();
            Merge(lc_small);
        }

        /// <summary>
        /// After the base class drops old entries, removes every content and layer no longer
        /// referenced by any entry and shifts the remaining entries' indexes down to match.
        /// </summary>
        public override void RemoveOlderThan(int days)
        {
            base.RemoveOlderThan(days);

            // Each slot ends as either -1, meaning the item is unused and will be removed, or the
            // number of unused items before it, which is how far its index must drop. Initialize
            // leaves the zeroes of an int array unchanged.
            int[] newContentIndexes = new int[ContentInfos.Count];
            newContentIndexes.Initialize();

            for (int i = 0; i < ContentInfos.Count; i++)
            {
                // Example with four contents where 0 and 2 are unused: after i=0 the array is
                // [-1,1,1,1], and after i=2 it is [-1,1,-1,2], so an entry pointing at 3 moves to
                // 1.
                if (!Entries.Any(entry => (entry as LogContentPlayedEntry).ContentIndex == i))
                {
                    newContentIndexes[i] = -1;
                    for (int laterIndex = i + 1; laterIndex < ContentInfos.Count; laterIndex++)
                        newContentIndexes[laterIndex]++;
                }
            }

            int[] newLayerIndexes = new int[Layers.Count];
            newLayerIndexes.Initialize();

            for (int i = 0; i < Layers.Count; i++)
            {
                if (!Entries.Any(entry => (entry as LogContentPlayedEntry).LayerIndex == i))
                {
                    newLayerIndexes[i] = -1;
                    for (int laterIndex = i + 1; laterIndex < Layers.Count; laterIndex++)
                        newLayerIndexes[laterIndex]++;
                }
            }

            // Each earlier removal shifts the list left by one, so the original index i is now at
            // i minus the number already removed.
            int removedContInfos = 0;
            for (int i = 0; i < newContentIndexes.Length; i++)
            {
                if (newContentIndexes[i] == -1)
                {
                    ContentInfos.RemoveAt(i - removedContInfos);
                    removedContInfos++;
                }
            }

            int removedLayers = 0;
            for (int i = 0; i < newLayerIndexes.Length; i++)
            {
                if (newLayerIndexes[i] == -1)
                {
                    Layers.RemoveAt(i - removedLayers);
                    removedLayers++;
                }
            }

            // Only items still in use are referenced by remaining entries, so the offset read here
            // is never -1.
            foreach (LogContentPlayedEntry entry in Entries)
            {
                entry.LayerIndex -= newLayerIndexes[entry.LayerIndex];
                entry.ContentIndex -= newContentIndexes[entry.ContentIndex];
            }
        }

        /// <summary>
        /// Serializes to LogTempFileName first and only then replaces FileName. A failure while
        /// writing leaves the previous log file in place, and all errors are silently ignored.
        /// </summary>
        public override void Save(string FileName)
        {
            Stream fs = null;
            try
            {
                File.Delete(LogTempFileName);

                fs = File.OpenWrite(LogTempFileName);
                // Built once: a serializer with extra types is not cached by the framework.
                if (saveSerializer == null)
                    saveSerializer = new XmlSerializer(this.GetType(), new Type[] { typeof(LogContentPlayedEntry) });
                saveSerializer.Serialize(fs, this);
                // The stream must be closed before File.Move can rename the temporary file; the
                // second Close in finally does no further harm.
                fs.Close();

                File.Delete(FileName);
                File.Move(LogTempFileName, FileName);
            }
            catch
            { }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Replaces Entries, ContentInfos and Layers together from the file so the stored indexes
        /// stay consistent. Any error is ignored and the current data is kept.
        /// </summary>
        public override void Load(string FileName)
        {
            Stream fs = null;
            try
            {
                fs = File.OpenRead(FileName);
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                LogContentPlayed lc = (LogContentPlayed)serializer.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { XmlResolver = null }));
                this.Entries = lc.Entries;
                this.ContentInfos = lc.ContentInfos;
                this.Layers = lc.Layers;
            }
            catch
            { 
                //Error while loading log
            }
            finally
            {
                if (fs!=null) fs.Close();
            }
        }
    }
    #endregion

    #region DescriptedValue<T>
    /// <summary>
    /// Pairs a value with display text. ToString returns the Description so list controls show it.
    /// CompareTo orders by comparing Value with a raw T using the default comparer.
    /// </summary>
    public class DescriptedValue<T> : IComparable<T>
    {
        public T Value = default(T);
        public string Description = string.Empty;

        public DescriptedValue()
        {
        }

        public override string ToString()
        {
            return Description;
        }

        public int CompareTo(T other)
        {
            return Comparer<T>.Default.Compare(this.Value, other);
        }
    }
    #endregion

    #region Clonable
    /// <summary>
    /// Helper class for cloning objects
    /// </summary>
    public abstract class Clonable : ICloneable
    {
        /// <summary>
        /// Clone implementation = deep copy
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Needs a public parameterless constructor on the concrete type. Fields are first
            // copied one for one, and collection elements are cloned afterwards.
            object cl = Activator.CreateInstance(this.GetType());
            // Both arrays come from the same runtime type, so index i refers to the same field in
            // the source and in the copy.
            FieldInfo[] finfo_clones = cl.GetType().GetFields();

            int i = 0;
            foreach (FieldInfo finfo in this.GetType().GetFields())
            {
                // if field is cloneable => it's Clone method
                if (finfo.FieldType.GetInterface("ICloneable", true) != null)
                {
                    // A null cloneable field stays null in the copy.
                    ICloneable co = (ICloneable)finfo.GetValue(this);
                    finfo_clones[i].SetValue(cl, co == null ? null : co.Clone());
                }
                else // use reflection-based copy
                {
                    // Non-cloneable fields, including reference types, are copied as shared
                    // references.
                    finfo_clones[i].SetValue(cl, finfo.GetValue(this));
                }

                // if field is enumerate => copy it's elements in the same way
                if (finfo.FieldType.GetInterface("IEnumerable", true) != null && finfo.GetValue(this) != null)
                {
                    IEnumerable ienum = (IEnumerable)finfo.GetValue(this);

                    // Lists are detected through IList and dictionaries through IDictionary. A
                    // type that implements neither keeps its shallow copy.
                    Type Listtype = finfo_clones[i].FieldType.GetInterface("IList", true);
                    Type Dictype = finfo_clones[i].FieldType.GetInterface("IDictionary", true);
                    int j = 0;

                    if (Listtype != null)
                    {
                        // Writing to list[j] in place relies on the copied list having the same
                        // length and order as the source list. A list that is not cloneable itself
                        // is still the source's, so the copy gets a list of its own first.
                        IList list = (IList)finfo_clones[i].GetValue(cl);
                        if (list == ienum)
                            finfo_clones[i].SetValue(cl, list = (IList)Activator.CreateInstance(list.GetType(), ienum));

                        // j follows the element position so each cloneable element replaces the
                        // item at the same index in the copied list. Null or non-cloneable
                        // elements keep the reference already there.
                        foreach (object element in ienum)
                        {
                            if (element != null && element.GetType().GetInterface("ICloneable", true) != null)
                            {
                                ICloneable co = (ICloneable)element;
                                list[j] = co.Clone();
                            }
                            j++;
                        }
                    }
                    else if (Dictype != null)
                    {
                        IDictionary dict = (IDictionary)finfo_clones[i].GetValue(cl);
                        // As for lists, a dictionary still shared with the source is first
                        // replaced by a new one built from the source entries, so that cloned
                        // values do not overwrite the original dictionary.
                        if (dict == ienum)
                            finfo_clones[i].SetValue(cl, dict = (IDictionary)Activator.CreateInstance(dict.GetType(), ienum));

                        // Cloneable values are replaced under the same key. Keys and other values
                        // stay shared.
                        foreach (DictionaryEntry element in (IDictionary)ienum)
                        {
                            if (element.Value != null && element.Value.GetType().GetInterface("ICloneable", true) != null)
                            {
                                ICloneable co = (ICloneable)element.Value;
                                dict[element.Key] = co.Clone();
                            }
                        }
                    }
                }

                // The source index moves with the foreach over the source fields so it stays
                // aligned with finfo_clones.
                i++;
            }

            return cl;
        }
    }
    #endregion

    #region FontFixed
    public class FontFixed
    {
        public string fontFamily;
        public float size;
        public FontStyle fontStyle;

        public FontFixed()
        {
        }

        /// <summary>
        /// Each step falls back instead of failing. An unknown family name becomes
        /// GenericSansSerif, and a size or style the family rejects becomes 14 point regular; both
        /// cases are logged.
        /// </summary>
        public Font GetFont()
        {
            FontFamily fontFam = null;
            try
            {
                fontFam = new FontFamily(fontFamily);
            }
            catch (Exception ex)
            {
                CommonStatics.logErrors.Add("Font Family cannot be loaded, using default", ex);
                if (fontFam == null)
                    fontFam = FontFamily.GenericSansSerif;
            }

            Font font = null;
            try
            {
                font = new Font(fontFam, size, fontStyle);
            }
            catch (Exception ex)
            {
                CommonStatics.logErrors.Add("Font Family do not supports given size and style, using default", ex);
                if (font == null)
                    font = new Font(fontFam, 14);
            }

            return font;
        }

        /// <summary>
        /// Copies only the family name, size and style, so other Font settings such as the unit are
        /// not kept.
        /// </summary>
        public void SetFont(Font font)
        {
            fontFamily = font.FontFamily.Name;
            size = font.Size;
            fontStyle = font.Style;
        }
    }
    #endregion

    #region ContentRssInfo : ContentInfo
    /// <summary>
    /// Describes one RSS or text item. It is persisted as Text, Link, a FontFixed and an ARGB
    /// colour. Height, yPosition, brush and rssUpdater are runtime rendering state and are not
    /// saved.
    /// </summary>
    public class ContentRssInfo : ContentInfo
    {
        /// <summary>
        /// Each read builds a new FontFixed from font. Setting it from XML rebuilds font through
        /// GetFont, with its fallbacks.
        /// </summary>
        [XmlElement("font")]
        public FontFixed XmlFont
        {
            get
            {
                FontFixed ff = new FontFixed();
                ff.SetFont(this.font);
                return ff;
            }
            set
            {
                this.font = value.GetFont();
            }
        }

        [XmlIgnore]
        public Brush brush;
        /// <summary>
        /// The colour is stored as a single ARGB integer. For example, opaque black is 0xFF000000,
        /// written as -16777216.
        /// </summary>
        [XmlElement("textColor")]
        public int XmlTextColor
        {
            get
            {
                return textColor.ToArgb();
            }
            set
            {
                textColor = Color.FromArgb(value);
            }
        }
        [XmlIgnore]
        public int Height;
        [XmlIgnore]
        public int yPosition;
        
        [XmlIgnore]
        public object rssUpdater;

        public string Text = string.Empty;
        public string Link = string.Empty;

        /// <summary>
        /// The default is a 14 point generic monospace font, replaced when XmlFont is deserialized.
        /// </summary>
        [XmlIgnore]
        public Font font = new Font(FontFamily.GenericMonospace, 14);

        [XmlIgnore]
        public Color textColor = Color.Black;


        public ContentRssInfo()
        {
        }
        /// <summary>
        /// Overrided interface implementation to get RSS content type
        /// </summary>
        /// <returns>enum type ({enum ContentTypes})</returns>
        public override ContentTypes GetContentType()
        {
            return ContentTypes.RSS;
        }
        /// <summary>
        /// Overrided method to get content info as string
        /// </summary>
        /// <returns>string containing relavant content information</returns>
        public override string ToString()
        {
            // Text and Link are joined with no separator. When both are empty a prompt is shown
            // instead, and that prompt is also what CompareTo compares.
            if (Text.Length == 0 && Link.Length == 0) return "[Please enter text...]"; 
            else return Text + Link;
        }

        /// <summary>
        /// Overrided interface implementation to compare infos
        /// </summary>
        /// <param name="obj">Must be oject of type ContentRssInfo</param>
        /// <returns>
        /// 	<para>0 : objects are the same</para>
        ///     <para>>0 : object 1 is greater than object 2</para>
        ///     <para>less than 0 : object 1 is less than object 2</para>
        /// </returns>
        public override int CompareTo(object obj)
        {
            // Non-RSS objects compare as less than this one. RSS items are ordered by their
            // displayed string, so two items with the same text and link compare equal.
            ContentRssInfo other = obj as ContentRssInfo;
            if (other == null)
                return -1;

            return Comparer.Default.Compare(this.ToString(), other.ToString());
        }
    }
    #endregion

    #region ClientSynchroInfo
    /// <summary>
    /// Carries a client's identity, screen size, capture devices, known files and its three logs in
    /// one XML document.
    /// </summary>
    public class ClientSynchroInfo
    {
        public int clientId;
        public string IP;
        public int width;
        public int height;

        public LogContentPlayed logContentPlayed;
        public LogMonitorStatus logMonitorStatus;
        public LogErrors logErrors;
        public List<CaptureDeviceInfo> captureDevices = new List<CaptureDeviceInfo>();
        public List<String> existingFiles = new List<string>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ClientSynchroInfo()
        {
        }

        /// <summary>
        /// The video and audio device types are passed to the serializer so captureDevices can hold
        /// them. Errors are logged and not rethrown.
        /// </summary>
        public void Save(string fileName)
        {
            Stream fs = null;
            try
            {
                File.Delete(fileName);
                fs = File.OpenWrite(fileName);
                XmlSerializer serializer = new XmlSerializer(this.GetType(), new Type[] { typeof(VideoDeviceInfo), typeof(AudioDeviceInfo) });

                serializer.Serialize(fs, this);
            }
            catch (Exception ex)
            {
                CommonStatics.logErrors.Add("ClientSynchroInfo -> Save", ex);
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }

        /// <summary>
        /// Unlike Save there is no catch, so a missing or invalid file throws to the caller after
        /// the stream is closed, and fields already assigned stay assigned.
        /// </summary>
        public void Load(string fileName)
        {
            Stream fs = null;
            try
            {
                fs = File.OpenRead(fileName);
                XmlSerializer serializer = new XmlSerializer(this.GetType(), new Type[] { typeof(VideoDeviceInfo), typeof(AudioDeviceInfo) });
                ClientSynchroInfo csi = (ClientSynchroInfo)serializer.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { XmlResolver = null }));
                this.clientId = csi.clientId;
                this.IP = csi.IP;
                this.width = csi.width;
                this.height = csi.height;
                this.captureDevices = csi.captureDevices;
                this.existingFiles = csi.existingFiles;
                this.logContentPlayed = csi.logContentPlayed;
                this.logMonitorStatus = csi.logMonitorStatus;
                this.logErrors = csi.logErrors;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
        }
    }
    #endregion

    #region ContentCaptureInfo : ContentInfo
    /// <summary>
    /// Describes a live capture source by video and audio device names and sources, tuner settings
    /// and capture formats.
    /// </summary>
    public class ContentCaptureInfo : ContentInfo
    {
        public string VideoDevice = string.Empty;
        public int TvTunerChannel = 0;
        public string VideoSource = string.Empty;
        /// <summary>
        /// Defaults are the first entries of the static format tables, read through their Value
        /// members.
        /// </summary>
        public Size VideoFrameSize = VideoFrameSizes.AllFrameSizes[0].Value;
        public double VideoFrameRate = VideoFrameRates.AllFrameRates[0].Value;

        public bool AudioViaPci = false;
        public string AudioCrossSource = string.Empty;

        public string AudioDevice = string.Empty;
        public string AudioSource = string.Empty;
        public int AudioChannels = Structures.AudioChannels.AllAudioChannels[0].Value;
        public int AudioSamplingRate = Structures.AudioSamplingRate.AllSamplingRates[0].Value;
        public int AudioSampleSize = Structures.AudioSampleSize.AllSampleSizes[0].Value;

        public TunerInputType TvTunerInput;

        public ContentCaptureInfo()
        {
        }

        public override ContentTypes GetContentType()
        {
            return ContentTypes.Capture;
        }

        public override string ToString()
        {
            // The video and audio device names joined by " // " serve as both display text and
            // sort key.
            return VideoDevice + " // " + AudioDevice;
        }

        public override int CompareTo(object obj)
        {
            // Non-capture objects compare as less than this one, and capture items are ordered by
            // the combined device string.
            ContentCaptureInfo other = obj as ContentCaptureInfo;
            if (other == null)
                return -1;

            return Comparer.Default.Compare(this.ToString(), other.ToString());
        }
    }
    #endregion

    #region ClientPlayInfo

    /// <summary>
    /// Holds one client's layout, as Layers, and the layers' schedules, as LayerPlayInfos, for the
    /// date range DateFrom to DateTo.
    /// </summary>
    public class ClientPlayInfo
    {
        public List<Layer> Layers = new List<Layer>();

        public List<LayerPlayInfo> LayerPlayInfos = new List<LayerPlayInfo>();

        /// <summary>
        /// Both dates default to the day the object is created.
        /// </summary>
        public DateTime DateFrom = DateTime.Today;
        public DateTime DateTo = DateTime.Today;

        public ClientPlayInfo()
        {
        }

        public override string ToString()
        {
            // Formats both dates with the current culture's short date pattern, so the display
            // depends on the machine's locale.
            return DateFrom.ToString("d", CultureInfo.CurrentCulture) + " - " + DateTo.ToString("d", CultureInfo.CurrentCulture);
        }

        public void Serialize(Stream s)
        {
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            serializer.Serialize(s, this);
        }

        /// <summary>
        /// Fills this instance from the stream, copying the four persisted fields from a temporary
        /// object. The caller owns and closes the stream.
        /// </summary>
        public void DeSerialize(Stream s)
        {
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            ClientPlayInfo tmp = (ClientPlayInfo)serializer.Deserialize(XmlReader.Create(s, new XmlReaderSettings { XmlResolver = null }));
            this.Layers = tmp.Layers;
            this.LayerPlayInfos = tmp.LayerPlayInfos;
            this.DateFrom = tmp.DateFrom;
            this.DateTo = tmp.DateTo;
        }

        /// <summary>
        /// Errors are shown in a message box and not rethrown. The stream is closed on both the
        /// success path and the error path.
        /// </summary>
        public void Save(string FileName)
        {
            Stream fs = null;
            try
            {
                File.Delete(FileName);
                fs = File.OpenWrite(FileName);
                this.Serialize(fs);
                fs.Close();
            }
            catch (Exception ex)
            {
                if (fs != null) fs.Close();
                MessageBox.Show("Error ocurred while trying to save ClientPlayInfo: " + ex.Message);
            }
        }

        public void Load(string FileName)
        {
            Stream fs = null;
            try
            {
                fs = File.OpenRead(FileName);
                this.DeSerialize(fs);
                fs.Close();
            }
            catch (Exception ex)
            {
                if (fs != null) fs.Close();
                MessageBox.Show("Error ocurred while trying to load ClientPlayInfo: " + ex.Message);
            }
        }

        /// <summary>
        /// Persists only the Layers list, without the schedules or dates, so it can be loaded
        /// separately with LoadLayers.
        /// </summary>
        public void SaveLayers(string p)
        {
            Stream fs = null;
            try
            {
                File.Delete(p);
                fs = File.OpenWrite(p);
                XmlSerializer serializer = new XmlSerializer(this.Layers.GetType());
                serializer.Serialize(fs, this.Layers);
                fs.Close();
            }
            catch (Exception ex)
            {
                if (fs != null) fs.Close();
                MessageBox.Show("Error ocurred while trying to save Layers: " + ex.Message);
            }
        }

        /// <summary>
        /// Replaces Layers only after deserialization succeeds. On an error the previous list is
        /// kept.
        /// </summary>
        public void LoadLayers(string p)
        {
            Stream fs = null;
            try
            {
                fs = File.OpenRead(p);
                XmlSerializer serializer = new XmlSerializer(this.Layers.GetType());
                this.Layers = (List<Layer>)serializer.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { XmlResolver = null }));
                fs.Close();
            }
            catch (Exception ex)
            {
                if (fs != null) fs.Close();
                MessageBox.Show("Error ocurred while trying to load Layers: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads schedules and reconciles them with the current Layers, so Layers should be loaded
        /// first. Schedules for unknown layer ids are dropped, matching ones are re-linked to their
        /// Layer object, and each layer without a schedule gets its own layerplayinfo.
        /// </summary>
        public void LoadLayerPlayInfos(string p)
        {
            Stream fs = null;
            try
            {
                fs = File.OpenRead(p);
                XmlSerializer serializer = new XmlSerializer(this.LayerPlayInfos.GetType());
                List<LayerPlayInfo> tmp = (List<LayerPlayInfo>)serializer.Deserialize(XmlReader.Create(fs, new XmlReaderSettings { XmlResolver = null }));
                fs.Close();

                // load layer info if playinfo's layer with requested id is present in this.Layers
                // remove element from list otherwise
                List<int> keptIds = new List<int>();
                // The index moves forward only when an item is kept, because RemoveAt shifts the
                // next item into position i.
                for (int i = 0; i < tmp.Count; )
                {
                    var filtered = this.Layers.Where(l => l.LayerId == tmp[i].LayerId);
                    if (filtered.Count() == 0)
                    {
                        tmp.RemoveAt(i);
                    }
                    else
                    {
                        // Any layer whose id is not kept here gets its own layerplayinfo added by
                        // the loop below.
                        keptIds.Add(tmp[i].LayerId);

                        // When several layers share the id, the first one in Layers is linked.
                        tmp[i].layer = filtered.First();
                        i++;
                    }
                }

                foreach (Layer l in this.Layers)
                {
                    if (!keptIds.Contains(l.LayerId))
                        tmp.Add(l.layerplayinfo);
                }

                // LayerPlayInfos is replaced only when the whole load succeeds. On an error the
                // previous schedules stay in place.
                this.LayerPlayInfos = tmp;
            }
            catch (Exception ex)
            {
                if (fs != null) fs.Close();
                MessageBox.Show("Error ocurred while trying to load Layers' Playlists: " + ex.Message);
            }
        }

        /// <summary>
        /// Persists only the LayerPlayInfos list. The layer references are not serialized and are
        /// rebuilt from LayerId by LoadLayerPlayInfos.
        /// </summary>
        public void SaveLayerPlayInfos(string p)
        {
            Stream fs = null;
            try
            {
                File.Delete(p);
                fs = File.OpenWrite(p);
                XmlSerializer serializer = new XmlSerializer(this.LayerPlayInfos.GetType());
                serializer.Serialize(fs, this.LayerPlayInfos);
                fs.Close();
            }
            catch (Exception ex)
            {
                if (fs != null) fs.Close();
                MessageBox.Show("Error ocurred while trying to save Layers' Playlists: " + ex.Message);
            }
        }
    }
    #endregion
}
