/*
 * Tests the client logs. LogContentPlayed stores contents and layers once and points to them from
 * its entries by index. LogMonitorStatus has a main file and a small file. ClientSynchroInfo
 * carries the logs, capture devices and file names through Save and Load. One test replaces the
 * static CommonStatics.logErrors, so it can count what the monitor query reports.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DirectX.Capture;
using Structures;
using Xunit;

namespace Tests
{
    public class LogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary file,
        /// which Dispose deletes.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Movies are equal by hash name, so the hash alone identifies the content here.
        /// </summary>
        private static ContentMovieInfo Movie(string hash)
        {
            return new ContentMovieInfo { FileName = hash + ".avi", HashFileName = hash };
        }

        private static LogContentPlayedEntry Entry(LogContentPlayed log, int index)
        {
            return (LogContentPlayedEntry)log.Entries[index];
        }

        [Fact]
        public void AddReusesEqualContentsAndLayers()
        {
            LogContentPlayed log = new LogContentPlayed();
            // The second Add passes new but equal objects. The counts below expect them to be
            // reused, so entries 0 and 1 both point at index 0 in each list.
            log.Add(Movie("a"), new Layer { LayerId = 1 }, TimeSpan.FromSeconds(5));
            log.Add(Movie("a"), new Layer { LayerId = 1 }, TimeSpan.FromSeconds(5));
            log.Add(Movie("b"), new Layer { LayerId = 2 }, TimeSpan.FromSeconds(5));

            Assert.Equal(2, log.ContentInfos.Count);
            Assert.Equal(2, log.Layers.Count);
            Assert.Equal(new[] { 0, 0, 1 }, log.Entries.Cast<LogContentPlayedEntry>().Select(e => e.ContentIndex));
            Assert.Equal(new[] { 0, 0, 1 }, log.Entries.Cast<LogContentPlayedEntry>().Select(e => e.LayerIndex));
        }

        [Fact]
        public void MergeSkipsHeldEntriesAndRenumbersTheOthers()
        {
            // The incoming entry at the held time matches the log's own and is skipped. The later
            // one points at other's "b", which is appended as content index 1. Other's "a" equals
            // the log's own and is not added twice.
            DateTime held = new DateTime(2026, 1, 1, 10, 0, 0);
            DateTime later = held.AddMinutes(1);
            LogContentPlayed log = new LogContentPlayed();
            log.ContentInfos.Add(Movie("a"));
            log.Layers.Add(new Layer { LayerId = 1 });
            log.Entries.Add(new LogContentPlayedEntry(held, 0, 0, TimeSpan.Zero));
            LogContentPlayed other = new LogContentPlayed();
            other.ContentInfos.Add(Movie("b"));
            other.ContentInfos.Add(Movie("a"));
            other.Layers.Add(new Layer { LayerId = 1 });
            other.Entries.Add(new LogContentPlayedEntry(held, 1, 0, TimeSpan.Zero));
            other.Entries.Add(new LogContentPlayedEntry(later, 0, 0, TimeSpan.Zero));

            log.Merge(other);

            Assert.Equal(new[] { "a", "b" }, log.ContentInfos.Select(c => ((ContentMovieInfo)c).HashFileName));
            Assert.Equal(2, log.Entries.Count);
            Assert.Equal(later, Entry(log, 1).When);
            Assert.Equal(1, Entry(log, 1).ContentIndex);
            Assert.Single(log.Layers);
        }

        [Fact]
        public void RemoveOlderThanRenumbersWhatStaysAndTheLogSurvivesSaveAndLoad()
        {
            LogContentPlayed log = new LogContentPlayed();
            log.ContentInfos.Add(Movie("old"));
            log.ContentInfos.Add(Movie("new"));
            log.Layers.Add(new Layer { LayerId = 1 });
            log.Layers.Add(new Layer { LayerId = 2 });
            log.Entries.Add(new LogContentPlayedEntry(DateTime.Now.AddDays(-20), 0, 0, TimeSpan.Zero));
            log.Entries.Add(new LogContentPlayedEntry(DateTime.Now, 1, 1, TimeSpan.FromSeconds(7)));

            // Drops the entry from 20 days back along with the content and layer only it used. The
            // surviving entry's indexes are renumbered from 1 to 0, which the lookups after
            // loading check.
            log.RemoveOlderThan(10);
            log.Save(file);
            LogContentPlayed loaded = new LogContentPlayed();
            loaded.Load(file);

            LogContentPlayedEntry entry = Entry(loaded, 0);
            Assert.Single(loaded.Entries);
            Assert.Equal(TimeSpan.FromSeconds(7), entry.Duration);
            Assert.Equal("new", ((ContentMovieInfo)loaded.ContentInfos[entry.ContentIndex]).HashFileName);
            Assert.Equal(2, loaded.Layers[entry.LayerIndex].LayerId);
            Assert.Single(loaded.ContentInfos);
            Assert.Single(loaded.Layers);
        }

        [Fact]
        public void TheSmallFileIsMergedAtTheNextStart()
        {
            // Replays a close and the next start. The small file repeats the main file's entry,
            // adds one 11 days old and adds a ClientOff event. After merging and pruning to 10
            // days, the kept entry must appear once, followed by the new event.
            DateTime kept = DateTime.Now.AddHours(-1);
            string[] files = { "LogMonitorStatus.xml", "LogMonitorStatus.small.xml" };
            try
            {
                LogMonitorStatus log = new LogMonitorStatus();
                log.Entries.Add(new LogMonitorStatusEntry(kept, Status.ClientOn));
                log.Save();
                LogMonitorStatus atClose = new LogMonitorStatus();
                atClose.Entries.Add(new LogMonitorStatusEntry(DateTime.Now.AddDays(-11), Status.MonitorOff));
                atClose.Entries.Add(new LogMonitorStatusEntry(kept, Status.ClientOn));
                atClose.LogEvent(Status.ClientOff);
                atClose.SaveSmall();

                LogMonitorStatus atStart = new LogMonitorStatus();
                atStart.Load();
                atStart.MergeWithSmall();
                atStart.RemoveOlderThan(10);
                atStart.Save();
                LogMonitorStatus saved = new LogMonitorStatus();
                saved.Load();

                Assert.Equal(new[] { Status.ClientOn, Status.ClientOff }, saved.Entries.Cast<LogMonitorStatusEntry>().Select(e => e.Status).ToArray());
            }
            finally
            {
                // The parameterless Save, SaveSmall and Load work on these names beside the
                // program, so they are removed here.
                foreach (string name in files)
                    File.Delete(Path.Combine(Application.StartupPath, name));
            }
        }

        [Fact]
        public void AMonitorQueryThatFailsIsLoggedOnce()
        {
            // The test expects the monitor query to fail on this machine. It waits up to 100 × 50
            // ms = 5 s for the first error.
            LogErrors errors = CommonStatics.logErrors = new LogErrors();
            LogMonitorStatus log = new LogMonitorStatus();

            log.Start();
            for (int i = 0; i < 100 && errors.Entries.Count == 0; i++)
                Thread.Sleep(50);
            // A second Start and Stop must not log the same error again, and no status entry may
            // appear.
            log.Stop();
            log.Start();
            Thread.Sleep(500);
            log.Stop();

            Assert.Equal("Monitor status cannot be read", ((LogErrorsEntry)errors.Entries.Single()).Title);
            Assert.Empty(log.Entries);
        }

        [Fact]
        public void ClientSynchroInfoKeepsItsLogsAndDevices()
        {
            // Fills every part ClientSynchroInfo carries, so the round trip must keep each
            // device's own type and the error's exception text.
            ClientSynchroInfo info = new ClientSynchroInfo { clientId = 7, logContentPlayed = new LogContentPlayed(), logMonitorStatus = new LogMonitorStatus(), logErrors = new LogErrors() };
            info.logContentPlayed.Add(Movie("a"), new Layer { LayerId = 3 }, TimeSpan.FromSeconds(9));
            info.logMonitorStatus.LogEvent(Status.MonitorOn);
            info.logErrors.Add("Files Receiver", new InvalidOperationException("broken"));
            info.captureDevices.Add(new VideoDeviceInfo { deviceName = "camera", hasTuner = true, videoCapabilities = new VideoCapabilities() });
            info.captureDevices.Add(new AudioDeviceInfo { deviceName = "line in" });
            info.existingFiles.Add("hash");

            info.Save(file);
            ClientSynchroInfo loaded = new ClientSynchroInfo();
            loaded.Load(file);

            Assert.Equal(7, loaded.clientId);
            Assert.Equal(TimeSpan.FromSeconds(9), ((LogContentPlayedEntry)loaded.logContentPlayed.Entries[0]).Duration);
            Assert.Equal(3, loaded.logContentPlayed.Layers[0].LayerId);
            Assert.Equal(Status.MonitorOn, ((LogMonitorStatusEntry)loaded.logMonitorStatus.Entries[0]).Status);
            LogErrorsEntry error = (LogErrorsEntry)loaded.logErrors.Entries[0];
            Assert.Equal("Files Receiver", error.Title);
            Assert.Contains("broken", error.Exception);
            Assert.True(((VideoDeviceInfo)loaded.captureDevices[0]).hasTuner);
            Assert.IsType<AudioDeviceInfo>(loaded.captureDevices[1]);
            Assert.Equal(new[] { "hash" }, loaded.existingFiles);
        }
    }
}
