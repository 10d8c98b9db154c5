/*
 * Lists the saved recordings and lets the user play or delete the selected one. The list box is
 * bound to the shared collection in Recordings.Instance, so deletes show up in the list at once.
 * Playback reads the selected file from isolated storage on a separate thread and builds a mono
 * SoundEffect at the recording's stored sample rate. A 33 ms DispatcherTimer pumps the XNA
 * dispatcher and watches for the end of playback, which is the only place the buttons are restored
 * after a sound finishes.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Collections.Generic;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Audio;
using System.Threading;
using System.IO.IsolatedStorage;
using Simple_Recorder.Model;
using Simple_Recorder.ViewModelNamespace;
using System.IO;

namespace Simple_Recorder
{
    public partial class Browse : PhoneApplicationPage
    {
        /// <summary>
        /// Isolated storage folder that MainPage.saveFile writes into; a file's path is directory +
        /// "/" + FileName.
        /// </summary>
        private string directory = "recordings";
        private ViewModel vm;
        /// <summary>
        /// Set by playSound on its worker thread, so it stays null until the first play on this
        /// page.
        /// </summary>
        private SoundEffectInstance soundInstance;
        /// <summary>
        /// Set true in playSound and cleared only by dt_Tick once the instance leaves the Playing
        /// state.
        /// </summary>
        private bool soundIsPlaying;
        /// <summary>
        /// Kept in step with the list selection; playSound reads it when its thread starts.
        /// </summary>
        private Recording selectedRecording; 
        private DispatcherTimer dt;

        //  Constructor
        public Browse()
        {
            InitializeComponent();

            dt = new DispatcherTimer();
            // 33 ms gives about 30 ticks a second, which is how quickly a finished sound is
            // noticed.
            dt.Interval = TimeSpan.FromMilliseconds(33);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();

            vm = new ViewModel();
            // Binding the singleton's collection lets Recordings.Instance.Add and Remove update
            // this list without a reload.
            RecordingsListBox.DataContext = vm.recordings;


        }

        private void dt_Tick(object sender, EventArgs e)
        {
            try
            {
                // Calling FrameworkDispatcher.Update regularly is what lets XNA audio run inside a
                // Silverlight app. Any exception is swallowed so that the end-of-playback check
                // below still runs.
                FrameworkDispatcher.Update();
            }
            catch { }

            // This covers both a sound that reaches its end and one halted by Stop: either way the
            // state is no longer Playing, so the flag clears and delete, back and the Play style
            // come back.
            if (soundIsPlaying && soundInstance.State != SoundState.Playing)
            {
                soundIsPlaying = false;
                btnDelete.IsEnabled = true;
                btnBack.IsEnabled = true;
                btnPlayStop.Style = Application.Current.Resources["BtnPlayStyle"] as Style;
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Going back discards this page, so its timer stops and no longer keeps the page alive.
            if (e.NavigationMode == NavigationMode.Back)
            {
                dt.Stop();
            }
        }

        //  Back Button
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // One tick before leaving pumps the dispatcher and restores the button state if the
            // sound has just ended.
            dt_Tick(sender, e);
            this.NavigationService.GoBack();
        }

        //  Delete Button
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

            int index = RecordingsListBox.SelectedIndex;
            // -1 means nothing is selected.
            if (index != -1)
            {
                // The list box shows the same collection, so its index picks the same entry in
                // Recordings.Instance.recordings.
                if (MessageBox.Show("Delete '" + Recordings.Instance.recordings[index].Name + "'?", "Confirm delete", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Deletes the .wav file first, then the entry, and stores the updated list.
                    Recordings.Instance.Remove(index);
                    RecordingsListBox.UpdateLayout();

                }
            }
        }

        //  On item selected
        private void RecordingsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Delete and play are enabled only while an item is selected.
            btnDelete.IsEnabled = RecordingsListBox.SelectedIndex != -1;

            btnPlayStop.IsEnabled = RecordingsListBox.SelectedIndex != -1;

            if (RecordingsListBox.SelectedItems.Count > 0)
            {
                int selectedItemIndex = RecordingsListBox.SelectedIndex;
                // The item comes from the list's items, not its container, which is null while the
                // selected item is not realized.
                this.selectedRecording = RecordingsListBox.Items[selectedItemIndex] as Recording;
            }
            else
            {
                this.selectedRecording = null;
            }
        }

        //    Play & Stop Button
        private void btnPlayStop_Click(object sender, RoutedEventArgs e)
        {
            // Stop if playing    
            if (soundIsPlaying)
            {
                // Stopping changes the instance state, so the next dt_Tick clears soundIsPlaying
                // and re-enables delete; only back and the style are restored here.
                soundInstance.Stop();
                btnPlayStop.Style = Application.Current.Resources["BtnPlayStyle"] as Style;
                btnBack.IsEnabled = true;
            }
            else
            {
                // Delete and back stay disabled until dt_Tick sees that playback has ended.
                btnDelete.IsEnabled = false;
                btnBack.IsEnabled = false;
                btnPlayStop.Style = Application.Current.Resources["BtnStopStyle"] as Style;
                // The file read and SoundEffect creation run off the UI thread.
                Thread newThread = new Thread(playSound);
                newThread.Start();
            }
        }

        private void playSound()
        {
            string filename = this.selectedRecording.FileName;
            string path = directory + "/" + filename;
            // The file name comes from the selection that was current when the thread started.
            IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication();
            IsolatedStorageFileStream ISFS = new IsolatedStorageFileStream(path, FileMode.Open, ISF);

            // The whole file is loaded into memory in a single read.
            byte[] buffer = new byte[ISFS.Length];
            ISFS.Read(buffer, 0, buffer.Length);
            ISFS.Close();

            // Built as 16-bit mono PCM at the sample rate saved with the recording.
            SoundEffect sound = new SoundEffect(buffer, this.selectedRecording.SampleRate, AudioChannels.Mono);
            soundInstance = sound.CreateInstance();
            // The flag is set on this thread and read by dt_Tick on the UI thread.
            soundIsPlaying = true;
            soundInstance.Play();
        }
    }
}
