/*
 * Describes one saved take: its display name and number, the file name inside the recordings
 * folder, the sample rate needed to play it back, and its length, save time and size. LengthStr
 * and TimeStr give display text. Instances live in the collection that Recordings stores in the
 * application settings.
 */
using System;
using System.ComponentModel;

namespace Simple_Recorder.Model
{
    public class Recording : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public int Number { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Playback uses this rate, so it must match the rate the take was recorded at.
        /// </summary>
        public int SampleRate { get; set; }
        public TimeSpan Length { get; set; }
        public DateTime Time { get; set; }
        public string LengthStr
        {
            get
            {
                // Hours count into the minutes, so a take of 1 h 2 min 3.45 s shows as 62:03.45.
                string timeString = "{0:00}:{1:00}.{2:00}";
                timeString = String.Format(timeString, (int)Length.TotalMinutes, Length.Seconds, Length.Milliseconds/10);
                return timeString;
            }
        }
        public string TimeStr
        {
            get
            {
                // In a custom format, "/" and ":" are replaced by the current culture's date and
                // time separators.
                string timeString ="{0:yyyy/MM/dd HH:mm:ss}";
                timeString = String.Format(timeString, Time);
                return timeString;
            }
           
        }
        /// <summary>
        /// Size in bytes of the whole .wav file, header included.
        /// </summary>
        public long Size { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Recording GetCopy()
        {
            // A shallow copy; every member is a string or a value type, but the copy shares any
            // PropertyChanged subscribers.
            return (Recording) this.MemberwiseClone();
        }

    }
}
