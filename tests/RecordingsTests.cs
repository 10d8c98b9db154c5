/*
 * Tests the recording list and the text of its list lines. The first test fills the in-memory
 * settings and a recordings directory before Recordings.Instance is first read, so the singleton
 * should hand back that stored list. It then checks that adding puts the newest first and keeps
 * the settings entry pointing at the same list, and that removing by position deletes that
 * recording's file. The second test pins the culture so the formatted length and time are
 * predictable.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using Simple_Recorder.Model;
using Xunit;

namespace Simple_Recorder.Tests
{
    public class RecordingsTests
    {
        // Recordings.Instance is made once per run, so this is the only test that touches it.
        [Fact]
        public void SavedListIsLoadedAtStartTakesNewestFirstAndDeletesFiles()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            var saved = new ObservableCollection<Recording>
            {
                new Recording() { Name = "Recording 2", Number = 2, FileName = "test-2.wav" },
                new Recording() { Name = "Recording 1", Number = 1, FileName = "test-1.wav" }
            };
            // This must be in place before Recordings.Instance is first used, since the test
            // expects the singleton to pick up this exact list.
            settings["recordings"] = saved;

            IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication();
            ISF.CreateDirectory("recordings");
            foreach (string name in new[] { "test-1.wav", "test-2.wav", "test-3.wav" })
            {
                ISF.CreateFile("recordings/" + name).Close();
            }
            try
            {
                // A restart hands out the list that the settings kept.
                Assert.Same(saved, Recordings.Instance.recordings);

                var newest = new Recording() { Name = "Recording 3", Number = 3, FileName = "test-3.wav" };
                Recordings.Instance.Add(newest);
                Assert.Equal(new[] { 3, 2, 1 }, Recordings.Instance.recordings.Select(r => r.Number));
                Assert.Same(Recordings.Instance.recordings, settings["recordings"]);

                // After the add, position 1 holds Recording 2, so test-2.wav must go while
                // test-3.wav stays.
                Recordings.Instance.Remove(1);
                Assert.False(ISF.FileExists("recordings/test-2.wav"));
                Assert.True(ISF.FileExists("recordings/test-3.wav"));
                Assert.Equal(new[] { 3, 1 }, Recordings.Instance.recordings.Select(r => r.Number));
                Assert.Equal(new[] { 3, 1 }, ((ObservableCollection<Recording>)settings["recordings"]).Select(r => r.Number));
            }
            finally
            {
                // GetFileNames returns bare names, so the directory prefix is added back; the
                // pattern clears all three test files even if an assertion failed.
                foreach (string name in ISF.GetFileNames("recordings/test-*.wav"))
                {
                    ISF.DeleteFile("recordings/" + name);
                }
            }
        }

        [Fact]
        public void ListLinesShowLengthAndTime()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var recording = new Recording() { Length = new TimeSpan(0, 0, 2, 3, 456), Time = new DateTime(2026, 8, 1, 9, 5, 7) };
                // 2 min 3.456 s shows as 02:03.45, so the last millisecond digit is dropped rather
                // than rounded to .46.
                Assert.Equal("02:03.45", recording.LengthStr);
                Assert.Equal("2026/08/01 09:05:07", recording.TimeStr);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
