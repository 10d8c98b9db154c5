/*
 * Exposes Recordings.Instance.recordings as a bindable property and has no state of its own, so
 * every ViewModel sees the same collection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using Simple_Recorder.Model;

namespace Simple_Recorder.ViewModelNamespace
{
    public class ViewModel
    {
        public ObservableCollection<Recording> recordings
        {
            get { return Recordings.Instance.recordings; }
            // Assigning here replaces the singleton's collection for every page.
            set { Recordings.Instance.recordings = value; }
        }

        public void GetRecordings()
        {
        }

        public ViewModel()
        {

        }

    }
}
