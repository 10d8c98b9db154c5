// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings, which .NET does not
// have. It keeps the values in memory for the tests' run, with just the members that src/ calls;
// on the phone the host saves the settings when the app closes.
using System.Collections.Generic;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private static readonly IsolatedStorageSettings applicationSettings = new IsolatedStorageSettings();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings; }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
