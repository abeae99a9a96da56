/*
 * Checks the promotion parts: a presentation and its layout properties saved by their managers and
 * loaded again from a fresh temporary folder, and the timing of PresentationPlayer. Timing is
 * observed through Recorder, which queues every OnStateChanged with the active element's text and
 * the milliseconds since the recorder was built. Tests read that queue with timeouts, so a player
 * that stops changing makes Take return fewer items instead of hanging, and Quiet can prove that
 * nothing happened for a while.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using VisualizationExtensions;
using Xunit;

namespace Tests.Visualization {
    public class PromotionTests {
        static string NewBasePath() {
            // The trailing separator matters: the loaded PresentationPath is compared with this
            // exact string, and LogoPath is this string followed directly by the file name.
            return Path.Combine(Path.GetTempPath(), "promotions-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        }

        [Fact]
        public void PresentationSurvivesSaveAndLoad() {
            var basePath = NewBasePath();
            var saved = PresentationManager.Instance.CreatePresentation(basePath, PromoInfo.cMediaPresentationFilename);
            saved.Interval = TimeSpan.FromSeconds(90);
            saved.ShowTime = TimeSpan.FromSeconds(12.5);
            saved.ElementList.Add(new PresentationElement { MediaFileName = "clip.mp4", ShowFullLength = true });
            // Markup characters, an ampersand and quotes check that the saved form keeps such text
            // and loads it unchanged.
            saved.ElementList.Add(new PresentationElement { Text = "Happy hour <5 & 7> \"today\"" });
            PresentationManager.Instance.SavePresentation(saved);

            var loaded = PresentationManager.Instance.LoadPresentation(basePath, PromoInfo.cMediaPresentationFilename);
            Assert.Equal(saved.Interval, loaded.Interval);
            Assert.Equal(saved.ShowTime, loaded.ShowTime);
            Assert.Equal(basePath, loaded.PresentationPath);
            // Each element is flattened to "media|full length|text"; an unset MediaFileName or
            // Text concatenates as nothing, giving "clip.mp4|True|" and "|False|...".
            Assert.Equal(new[] { "clip.mp4|True|", "|False|Happy hour <5 & 7> \"today\"" },
                loaded.ElementList.Select(e => e.MediaFileName + "|" + e.ShowFullLength + "|" + e.Text));
        }

        [Fact]
        public void SavedLayoutPropertiesLoadWithTheLogoPathColourAndSizeALayoutBinds() {
            var basePath = NewBasePath();
            var manager = new PromoLayoutManager();
            var saved = manager.CreateLayoutProperties(basePath, PromoInfo.cLayoutPropertiesFilename);
            saved.LogoFileName = "Logo.png";
            saved.TextColor = "#FF112233";
            saved.TextFontSize = 48;
            manager.SaveLayoutProperties(saved);

            var loaded = manager.LoadLayoutProperties(basePath, PromoInfo.cLayoutPropertiesFilename);
            // LogoPath joins the base path and LogoFileName, giving basePath + "Logo.png"; colour
            // and size come back as saved.
            Assert.Equal(new object[] { basePath + "Logo.png", "#FF112233", 48 }, new object[] { loaded.LogoPath, loaded.TextColor, loaded.TextFontSize });
        }

        // Records each change of the active element with the time it came.
        sealed class Recorder {
            /// <summary>
            /// Each entry is (active element's text or "-" for none, milliseconds on clock when the
            /// change was seen).
            /// </summary>
            readonly BlockingCollection<Tuple<string, long>> changes = new BlockingCollection<Tuple<string, long>>();
            readonly Stopwatch clock = Stopwatch.StartNew();
            public readonly PresentationPlayer Player = new PresentationPlayer();

            public Recorder(TimeSpan interval, TimeSpan showTime, params PresentationElement[] elements) {
                var presentation = new Presentation { Interval = interval, ShowTime = showTime };
                foreach (var element in elements) presentation.ElementList.Add(element);
                Player.Presentation = presentation;
                // The player raises its changes on the context of the thread that starts it; a plain
                // one (the thread pool) keeps them clear of the test runner's busy threads.
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                Player.OnStateChanged += (s, e) => {
                    var active = Player.ActivePresentationElement;
                    changes.Add(Tuple.Create(active == null ? "-" : active.Text, clock.ElapsedMilliseconds));
                };
            }

            /// <summary>
            /// Waits up to 5 s for each further change and stops at the first timeout, so the
            /// caller gets fewer items than asked when the player goes silent.
            /// </summary>
            public List<Tuple<string, long>> Take(int count) {
                var taken = new List<Tuple<string, long>>();
                Tuple<string, long> change;
                while (taken.Count < count && changes.TryTake(out change, 5000)) taken.Add(change);
                return taken;
            }

            /// <summary>
            /// True when no change arrives within the given milliseconds; a change that does arrive
            /// is consumed.
            /// </summary>
            public bool Quiet(int milliseconds) {
                Tuple<string, long> change;
                return !changes.TryTake(out change, milliseconds);
            }
        }

        static PresentationElement Text(string text, bool fullLength = false) {
            return new PresentationElement { Text = text, ShowFullLength = fullLength };
        }

        [Fact]
        public void PlayerShowsEachElementForShowTimeWithIntervalBetweenInListOrder() {
            // Expected timeline: A for 200 ms, nothing for 1000 ms, B for 200 ms, nothing for 1000
            // ms, then A again, as the list wraps.
            var recorder = new Recorder(TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(200), Text("A"), Text("B"));
            recorder.Player.Start();
            var changes = recorder.Take(5);
            recorder.Player.Stop();

            Assert.Equal(new[] { "A", "-", "B", "-", "A" }, changes.Select(c => c.Item1));
            var durations = changes.Zip(changes.Skip(1), (a, b) => b.Item2 - a.Item2).ToList();
            // durations[0] and [2] are the show times of A and B, allowed 170 to 900 ms around
            // 200; durations[1] and [3] are the gaps, allowed 970 to 5000 ms around the 1000 ms
            // interval.
            Assert.All(new[] { durations[0], durations[2] }, shown => Assert.InRange(shown, 170, 900));
            Assert.All(new[] { durations[1], durations[3] }, gap => Assert.InRange(gap, 970, 5000));
        }

        [Fact]
        public void FullLengthElementWaitsForItsMediaAndNoIntervalJoinsElements() {
            // A zero interval and a 50 ms show time, with A marked to show at full length.
            var recorder = new Recorder(TimeSpan.Zero, TimeSpan.FromMilliseconds(50), Text("A", true), Text("B"));
            recorder.Player.Start();
            Assert.Equal("A", recorder.Take(1).Single().Item1);
            // 300 ms is six show times, so A ending on its own would show up here.
            Assert.True(recorder.Quiet(300), "a full-length element must not end at its show time");

            recorder.Player.HandleMediaFinished();
            // Without an interval the next element follows at once, and after the last the first.
            Assert.Equal(new[] { "B", "A" }, recorder.Take(2).Select(c => c.Item1));

            recorder.Player.Stop();
            // Stop raises one last change with no active element, after which nothing further may
            // arrive.
            Assert.Equal("-", recorder.Take(1).Single().Item1);
            Assert.Null(recorder.Player.ActivePresentationElement);
            Assert.True(recorder.Quiet(200), "a stopped player must not move on");
        }
    }
}
