/*
 * Tests that the client schedule survives XML save and load. This covers a ServerSynchroInfo with
 * movie, RSS and capture layers, an RSS slot's contents saved alone, and play infos saved apart
 * from their layers. The assembly attribute runs tests one at a time, which these tests need
 * because they share static state, such as CommonStatics and the Filters lists, and files beside
 * the program.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using DShowNET;
using Structures;
using WpfClient;
using Xunit;
using TimeZoneInfo = Structures.TimeZoneInfo;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ScheduleTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        private static TimeZoneInfo RssSlot()
        {
            // An RSS slot from 8:00 to 12:30: the background comes first, then one ticker item
            // with text, font and colour, and one with only a link.
            TimeZoneInfo slot = new TimeZoneInfo { TimeFrom = new TimeSpan(8, 0, 0), TimeTo = new TimeSpan(12, 30, 0) };
            slot.Contents.Add(new ContentBackgroundInfo { RssPosition = RssPosition.Horizontal, backColor = Color.FromArgb(255, 10, 20, 30), HorizontalSpeed = 80 });
            slot.Contents.Add(new ContentRssInfo { Text = "news", font = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold), textColor = Color.FromArgb(255, 200, 0, 0) });
            slot.Contents.Add(new ContentRssInfo { Link = "feed.xml" });
            return slot;
        }

        [Fact]
        public void ScheduleKeepsItsLayersSlotsAndContents()
        {
            ClientPlayInfo plan = new ClientPlayInfo();
            // Layer 1 has "fade" selected, so the round trip must keep the selection flag in
            // ConfigData.
            plan.Layers.Add(new Layer { LayerId = 1, Transitions = new AllTransitions(new ObservableCollection<TransitionDescription> { new TransitionDescription { Uid = "fade", IsSelected = true } }) });
            plan.Layers.Add(new Layer { LayerId = 2 });
            plan.Layers.Add(new Layer { LayerId = 3 });
            LayerPlayInfo movies = new LayerPlayInfo { LayerId = 1, ContentType = ContentTypes.Movie };
            movies.TimeZoneInfos.Add(new TimeZoneInfo());
            movies.TimeZoneInfos[0].Contents.Add(new ContentMovieInfo { FileName = "a.avi", HashFileName = "hash.avi", Duration = TimeSpan.FromSeconds(12) });
            LayerPlayInfo rss = new LayerPlayInfo { LayerId = 2, ContentType = ContentTypes.RSS };
            rss.TimeZoneInfos.Add(RssSlot());
            LayerPlayInfo capture = new LayerPlayInfo { LayerId = 3, ContentType = ContentTypes.Capture };
            capture.TimeZoneInfos.Add(new TimeZoneInfo());
            capture.TimeZoneInfos[0].Contents.Add(new ContentCaptureInfo { VideoDevice = "camera", AudioViaPci = true, TvTunerInput = TunerInputType.Antenna });
            plan.LayerPlayInfos.AddRange(new[] { movies, rss, capture });
            ServerSynchroInfo ssi = new ServerSynchroInfo { playImmediately = true };
            ssi.ClientPlayInfos.Add(plan);

            ssi.Save(file);
            ServerSynchroInfo loaded = new ServerSynchroInfo();
            loaded.Load(file);

            Assert.True(loaded.playImmediately);
            ClientPlayInfo loadedPlan = loaded.ClientPlayInfos.Single();
            Assert.Equal("fade", loadedPlan.Layers[0].Transitions.ConfigData.Single(t => t.IsSelected).Uid);
            Assert.Equal(TimeSpan.FromSeconds(12), ((ContentMovieInfo)loadedPlan.LayerPlayInfos[0].TimeZoneInfos[0].Contents[0]).Duration);
            TimeZoneInfo slot = loadedPlan.LayerPlayInfos[1].TimeZoneInfos.Single();
            Assert.Equal(new TimeSpan(8, 0, 0), slot.TimeFrom);
            Assert.Equal(new TimeSpan(12, 30, 0), slot.TimeTo);
            ContentBackgroundInfo background = (ContentBackgroundInfo)slot.Contents[0];
            // Colours are compared by ToArgb because Color equality also compares name and state,
            // which a colour read back need not share.
            Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), background.backColor.ToArgb());
            Assert.Equal(RssPosition.Horizontal, background.RssPosition);
            Assert.Equal(80, background.HorizontalSpeed);
            ContentRssInfo ticker = (ContentRssInfo)slot.Contents[1];
            // Compared with a freshly built Font, so the loaded font must equal it by value, not
            // by identity.
            Assert.Equal(((ContentRssInfo)RssSlot().Contents[1]).font, ticker.font);
            Assert.Equal(Color.FromArgb(255, 200, 0, 0).ToArgb(), ticker.textColor.ToArgb());
            Assert.Equal("feed.xml", ((ContentRssInfo)slot.Contents[2]).Link);
            ContentCaptureInfo captured = (ContentCaptureInfo)loadedPlan.LayerPlayInfos[2].TimeZoneInfos[0].Contents[0];
            Assert.True(captured.AudioViaPci);
            Assert.Equal(TunerInputType.Antenna, captured.TvTunerInput);
        }

        [Fact]
        public void RssSlotContentsAreSavedAndLoaded()
        {
            // Read back with ContentTypes.RSS: the first content becomes a ContentBackgroundInfo
            // and the rest ticker items, whose ToString gives the text or else the link.
            RssSlot().SaveContents(file);
            TimeZoneInfo loaded = new TimeZoneInfo();
            loaded.LoadContents(file, ContentTypes.RSS);

            Assert.IsType<ContentBackgroundInfo>(loaded.Contents[0]);
            Assert.Equal(new[] { "news", "feed.xml" }, loaded.Contents.Skip(1).Select(c => c.ToString()));
        }

        [Fact]
        public void PlayInfosAreRelinkedToTheirLayersByIdAndUnknownOnesDropped()
        {
            // Layers are loaded before play infos, so LoadLayerPlayInfos can link each play info
            // to the loaded layer with its id.
            string layersFile = file + ".layers";
            ClientPlayInfo plan = new ClientPlayInfo();
            plan.Layers.Add(new Layer { LayerId = 4, Title = "top" });
            plan.Layers.Add(new Layer { LayerId = 9, Title = "bottom" });
            plan.LayerPlayInfos.Add(new LayerPlayInfo { LayerId = 9, ContentType = ContentTypes.RSS });
            plan.LayerPlayInfos.Add(new LayerPlayInfo { LayerId = 5 });
            plan.LayerPlayInfos.Add(new LayerPlayInfo { LayerId = 4 });
            try
            {
                plan.SaveLayers(layersFile);
                plan.SaveLayerPlayInfos(file);
                ClientPlayInfo loaded = new ClientPlayInfo();
                loaded.LoadLayers(layersFile);
                loaded.LoadLayerPlayInfos(file);

                // Play info 5 has no layer and is dropped. 9 and 4 keep their saved order, and
                // each refers to the very Layer object loaded.
                Assert.Equal(new[] { 9, 4 }, loaded.LayerPlayInfos.Select(i => i.LayerId));
                Assert.Equal("bottom", loaded.LayerPlayInfos[0].layer.Title);
                Assert.Same(loaded.Layers[0], loaded.LayerPlayInfos[1].layer);
                Assert.Equal(ContentTypes.RSS, loaded.LayerPlayInfos[0].ContentType);
            }
            finally
            {
                File.Delete(layersFile);
            }
        }
    }
}
