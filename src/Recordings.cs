/*
 * Keeps a single, lazily created list of recordings, newest first, and stores it in
 * IsolatedStorageSettings under the key "recordings". Add and Remove each change the collection
 * and then store it again, and Remove also deletes the matching .wav file. Pages and the ViewModel
 * all reach the same collection through Instance.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Simple_Recorder.Model;
using System.IO.IsolatedStorage;

namespace Simple_Recorder
{
    public class Recordings
    {
        private static Recordings instance;

        /// <summary>
        /// May be replaced by loadRecordingsList or the ViewModel setter; anyone holding the old
        /// collection stops seeing changes.
        /// </summary>
        public ObservableCollection<Recording> recordings { get; set; }
        
        private string settingsTitleRec = "recordings";
        private string directory = "recordings";

        public static Recordings Instance {
            get
            {
                if (instance == null)
                {
                    // Created on first access, which also loads or seeds the stored list.
                    instance = new Recordings();
                }
                return Recordings.instance;
            }
        }

        private Recordings()
        {
            // Created first so that initRecordingsList can store it when no saved list exists.
            recordings = new ObservableCollection<Recording>(); 
            initRecordingsList();
        }

        private void initRecordingsList()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (!settings.Contains(settingsTitleRec))
            {
                // On first run, the empty collection is stored under the key.
                settings[settingsTitleRec] = recordings;
            }
            else
            {
                loadRecordingsList();
            }
        }

        public void loadRecordingsList()
        {
            ObservableCollection<Recording> tempRecordings;
            var settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.TryGetValue<ObservableCollection<Recording>>(settingsTitleRec, out tempRecordings))
            {
                // The stored collection replaces the empty one created in the constructor.
                recordings = tempRecordings;
            }
        }

        public void saveRecordingsList()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            // Points the settings entry at the current collection.
            settings[settingsTitleRec] = recordings;
        }

        public void Add(Recording r)
        {
            // Newest first; MainPage relies on index 0 being the latest take.
            this.recordings.Insert(0, r);
            saveRecordingsList();
        }

        public void Remove(int index)
        {
            // Builds the same folder and file name that saveFile used.
            string filename = directory + "/" + recordings[index].FileName;
            using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
            {
                ISF.DeleteFile(filename);
            }
            // The entry is removed only after the file delete returns.
            recordings.RemoveAt(index);
            saveRecordingsList();
        }
    }
}
