/*
 * Records audio from the default microphone into an in-memory WAV stream, plays the last take
 * back, and saves each take as a .wav file in isolated storage. A take starts by clearing the
 * stream and writing a 44-byte header with zero size fields. Each BufferReady event then appends
 * 500 ms of samples. On stop, the header sizes are patched in before the stream is saved and the
 * new entry is added to Recordings. A BackgroundWorker updates the elapsed-time label from a
 * Stopwatch, while a DispatcherTimer pumps XNA and restores the buttons when playback ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System.Windows.Threading;
using System.IO;
using System.Text;
using System.ComponentModel;
using Simple_Recorder.Model;
using System.IO.IsolatedStorage;
using System.Diagnostics;

namespace Simple_Recorder
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Raises BufferReady after each BufferDuration of captured audio.
        /// </summary>
        private Microphone microphone = Microphone.Default;

        /// <summary>
        /// Sized in btnStartStop_Click to hold exactly one BufferDuration and reused for every
        /// chunk.
        /// </summary>
        private byte[] buffer;

        private SoundEffectInstance soundInstance;
        private bool soundIsPlaying;
        /// <summary>
        /// Holds the current take as a WAV header followed by PCM data; it is reused across takes
        /// and cleared by SetLength(0).
        /// </summary>
        MemoryStream stream = new MemoryStream();

        /// <summary>
        /// Measures the length of the take; the worker and saveFile both read Elapsed.
        /// </summary>
        Stopwatch recordTimer = new Stopwatch();
        BackgroundWorker recordTimerBw = new BackgroundWorker();
        
        //  Constructor
        public MainPage()
        {
            InitializeComponent();

            DispatcherTimer dt = new DispatcherTimer();
            // Same 33 ms pump and playback watch as on the browse page.
            dt.Interval = TimeSpan.FromMilliseconds(33);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();

            // Progress reports run the label update on the UI thread; cancellation is how
            // recordTimerStop ends the worker loop.
            recordTimerBw.WorkerReportsProgress = true;
            recordTimerBw.WorkerSupportsCancellation = true;

            recordTimerBw.DoWork += new DoWorkEventHandler(bw_DoWork);
            recordTimerBw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            recordTimerBw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // Subscribed once, so every chunk for every take on this page is appended to the same
            // stream.
            microphone.BufferReady += new EventHandler<EventArgs>(microphone_BufferReady);
        }

        private void dt_Tick(object sender, EventArgs e)
        {
            try
            {
                // Microphone and SoundEffect both depend on FrameworkDispatcher.Update being
                // called regularly.
                FrameworkDispatcher.Update();
            }
            catch { }

            // Playback has ended by itself or through Stop, so delete, browse and the Play style
            // are restored.
            if (soundIsPlaying && soundInstance.State != SoundState.Playing)
            {
                soundIsPlaying = false;
                btnDelete.IsEnabled = true;
                btnBrowse.IsEnabled = true;
                btnPlayStop.Style = Application.Current.Resources["BtnPlayStyle"] as Style;
            }
        }

        private void microphone_BufferReady(object sender, EventArgs e)
        {
            // GetData fills the buffer and the whole buffer is appended. At 16000 Hz, 16-bit mono,
            // 500 ms is 16000 bytes.
            microphone.GetData(buffer);
            stream.Write(buffer, 0, buffer.Length);
        }

        //  Record & Stop Button
        private void btnStartStop_Click(object sender, RoutedEventArgs e)
        {
            // While the microphone is running, this click ends the take; otherwise it starts a new
            // one.
            if (microphone.State == MicrophoneState.Started)
            {
                btnPlayStop.IsEnabled = true;
                btnDelete.IsEnabled = true;
                btnBrowse.IsEnabled = true;
                // The order matters: capture stops, the header gets its final sizes, and only then
                // does saveFile copy the stream.
                microphone.Stop();
                UpdateWavHeader(stream);

                recordTimerStop();
                // The label shows the final elapsed time once the stopwatch has stopped.
                recordTimerText.Text = timeSpanFormat(recordTimer.Elapsed);

                btnStartStop.Style = Application.Current.Resources["BtnRecordStyle"] as Style;

                saveFile();
            }
            else
            {
                btnPlayStop.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnBrowse.IsEnabled = false;

                // Each BufferReady delivers 500 ms of audio.
                microphone.BufferDuration = TimeSpan.FromMilliseconds(500); 
                // Example: at 16000 Hz, 16-bit mono, 500 ms gives 16000 bytes.
                buffer = new byte[microphone.GetSampleSizeInBytes(microphone.BufferDuration)];

                // Drops the previous take while the MemoryStream keeps its capacity.
                stream.SetLength(0);
                microphone.Start();
                // Writes the header with both size fields set to 0; UpdateWavHeader fills them in
                // when the take stops.
                WriteWavHeader(stream, microphone.SampleRate);

                recordTimerStart();

                btnStartStop.Style = Application.Current.Resources["BtnRecordStopStyle"] as Style;
            }
        }


        private void recordTimerStop()
        {
            // WorkerSupportsCancellation is set true in the constructor, so the stopwatch is
            // stopped here.
            if (recordTimerBw.WorkerSupportsCancellation == true)
            {
                recordTimer.Stop();
            }
            // CancelAsync only raises a request. The loop sees it at its next check, within about
            // 15 ms, and then RunWorkerCompleted runs.
            recordTimerBw.CancelAsync();
        }

        private void recordTimerStart()
        {
            // The elapsed time resets for each take; a worker that is still stopping from the last
            // take is run again by bw_RunWorkerCompleted.
            recordTimer.Reset();
            recordTimer.Start();
            // IsBusy is true while the previous take's worker is still winding down; in that case
            // bw_RunWorkerCompleted starts it again.
            if (!recordTimerBw.IsBusy)
            {
                recordTimerBw.RunWorkerAsync();
            }
        }

        //  Play & Stop Button
        private void btnPlayStop_Click(object sender, RoutedEventArgs e)
        {
            // Stop if playing    
            if (soundIsPlaying)
            {
                // dt_Tick later clears soundIsPlaying and re-enables delete once the instance is
                // no longer Playing.
                soundInstance.Stop();
                btnPlayStop.Style = Application.Current.Resources["BtnPlayStyle"] as Style;
                btnBrowse.IsEnabled = true;
            }
            else
            {
                btnDelete.IsEnabled = false;
                btnBrowse.IsEnabled = false;
                btnPlayStop.Style = Application.Current.Resources["BtnStopStyle"] as Style;
                // SoundEffect creation from the take runs off the UI thread.
                Thread newThread = new Thread(playSound);
                newThread.Start();
            }
        }

        //  Plays the sound
        private void playSound()
        {
            // Copies the whole current stream and plays it as 16-bit mono at the microphone's
            // sample rate.
            SoundEffect sound = new SoundEffect(stream.ToArray(), microphone.SampleRate, AudioChannels.Mono);
            soundInstance = sound.CreateInstance();
            // Set on this worker thread; dt_Tick on the UI thread clears it.
            soundIsPlaying = true;
            soundInstance.Play();

        }

        //  Time worker
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = sender as BackgroundWorker;
            // Loops until cancelled, reporting about every 15 ms; each report triggers a label
            // update on the UI thread.
            while (true)
            {
                if (bw.CancellationPending == true)
                {
                    e.Cancel = true;
                    break;
                }
                else
                {
                    // The passed value goes unused, since bw_ProgressChanged reads the stopwatch
                    // itself.
                    bw.ReportProgress(0,recordTimer.Elapsed);
                    Thread.Sleep(15);
                }
            }
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancellation is the normal way this worker ends, through recordTimerStop.
            if (e.Cancelled)
            {
                // A take started while this worker was stopping, so it runs again for that take.
                if (microphone.State == MicrophoneState.Started)
                {
                    // A new take began while the old worker was stopping, so the worker runs again
                    // for that take.
                    recordTimerBw.RunWorkerAsync();
                }
            }
            else if (e.Error != null)
            {
            }
            else
            {
            }
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reads the live stopwatch rather than e.UserState.
            recordTimerText.Text = timeSpanFormat(recordTimer.Elapsed);
        }

        private string timeSpanFormat(TimeSpan ts)
        {
            string timeString = "{0:00}:{1:00}.{2:00}";
            // Hours are folded into minutes. Example: 75.234 s gives (int)TotalMinutes 1, Seconds
            // 15 and 234/10 = 23, so the text is "01:15.23".
            timeString = String.Format(timeString, (int)ts.TotalMinutes, ts.Seconds, ts.Milliseconds / 10);
            return timeString;
        }

        /// <summary>
        /// Writes the 44-byte PCM WAV header: the RIFF chunk, a 16-byte fmt chunk (format 1, one
        /// channel, the sample rate, byte rate, block align 2, 16 bits) and the data chunk tag. The
        /// size fields at offsets 4 and 40 are left at 0 for UpdateWavHeader.
        /// </summary>
        public void WriteWavHeader(Stream stream, int sampleRate)
        {
            // These tags are ASCII, so UTF-8 encodes each of them as four single bytes.
            Encoding encoding = Encoding.UTF8;

            stream.Write(encoding.GetBytes("RIFF"), 0, 4);
            stream.Write(BitConverter.GetBytes(0), 0, 4); //Temp place for filesize
            stream.Write(encoding.GetBytes("WAVE"), 0, 4);
            stream.Write(encoding.GetBytes("fmt "), 0, 4);
            stream.Write(BitConverter.GetBytes(16), 0, 4); //equals 16
            stream.Write(BitConverter.GetBytes((short)1), 0, 2);
            stream.Write(BitConverter.GetBytes((short)1), 0, 2); //Mono = 1, Stereo = 2
            stream.Write(BitConverter.GetBytes(sampleRate), 0, 4);
            // The byte rate is sampleRate × 2 bytes per mono 16-bit sample; for example, 16000 Hz
            // gives 32000.
            stream.Write(BitConverter.GetBytes(sampleRate * 2), 0, 4);
            stream.Write(BitConverter.GetBytes((short)2), 0, 2);
            stream.Write(BitConverter.GetBytes((short)16), 0, 2);
            stream.Write(encoding.GetBytes("data"), 0, 4);
            stream.Write(BitConverter.GetBytes(0), 0, 4); // Temp place for data size
        }

        public void UpdateWavHeader(Stream stream)
        {
            // Patching the header means seeking back into the stream, which a non-seekable stream
            // cannot do.
            if (!stream.CanSeek)
            {
                throw new Exception("Can't seek stream to update wav header");
            }

            // The position is saved and restored so that later writes still go to the end.
            var position = stream.Position;

            //Update Total Filesize
            stream.Seek(4, SeekOrigin.Begin);
            // The RIFF size excludes the first 8 bytes. Example: 16000 data bytes make a
            // 16044-byte stream, so 16036 goes at offset 4 and 16000 at offset 40.
            stream.Write(BitConverter.GetBytes((int)stream.Length - 8), 0, 4);

            //Update data section length
            stream.Seek(40, SeekOrigin.Begin);
            stream.Write(BitConverter.GetBytes((int)stream.Length - 44), 0, 4);

            //Reset stream Position
            stream.Seek(position, SeekOrigin.Begin);
        }

        // Save to file
        private string saveFile()
        {

            DateTime savetime = DateTime.Now;

            // The name is the local time to the second, so two saves in the same second share a
            // name, and FileMode.Create overwrites the file.
            string filetime = string.Format("{0:yyyy-MM-dd HH-mm-ss}", savetime) + ".wav";
            string directory = "recordings";
            string filename = directory + "/" + filetime;

            IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication();

            // The folder is created the first time a take is saved.
            if (!ISF.DirectoryExists(directory))
            {
                ISF.CreateDirectory(directory);
            }
             
            if (ISF.FileExists(filetime))
            {
                ISF.DeleteFile(filetime);
            }

            Recording newRecording;
            using (IsolatedStorageFileStream file = new IsolatedStorageFileStream(filename, FileMode.Create, ISF))
            {
                // Writes the whole take, header included.
                file.Write(stream.ToArray(), 0, stream.ToArray().Length);

                // Entries are newest first, so index 0 holds the highest number. If it is 7, the
                // new name is "Recording 8"; an empty list starts at 1.
                int number = Recordings.Instance.recordings.Count == 0 ? 1 : Recordings.Instance.recordings[0].Number+1;
                // Size is read before Close, so it equals the bytes just written; Length comes
                // from the stopwatch, not from the data size.
                newRecording = new Recording() { Name = "Recording " + number, Number = number, FileName = filetime, Length = recordTimer.Elapsed, SampleRate = microphone.SampleRate, Time = savetime, Size = file.Length};
                file.Close();          
            }
            // Inserts at the front and stores the updated list.
            Recordings.Instance.Add(newRecording);
            return filename;
        }

        //    Save Button
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current stream again as a new file and entry, then reports whether the
            // file exists.
            string filename = saveFile();

            IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication();
            temp.Text = ISF.FileExists(filename) ? "File '"+filename+"' created" : "File '"+filename+"' NOT created";
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Play and delete are disabled and the label is reset before navigating to the list
            // page.
            btnPlayStop.IsEnabled = false;
            btnDelete.IsEnabled = false;
            recordTimerText.Text = "00:00";
            this.NavigationService.Navigate(new Uri("/Browse.xaml", UriKind.Relative));
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // This button always acts on index 0, the newest recording.
            if (Recordings.Instance.recordings.Count > 0)
            {
                // Delete in confirm message
                if (MessageBox.Show("Delete '" + Recordings.Instance.recordings[0].Name + "'?", "Confirm delete", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Deletes both the file and the entry, then resets the controls, since the
                    // last take is gone.
                    Recordings.Instance.Remove(0);
                    btnPlayStop.IsEnabled = false;
                    btnDelete.IsEnabled = false;
                    recordTimerText.Text = "00:00";
                }
            }
        }

        

    }
}
