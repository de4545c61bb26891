// Stand-in for the phone's IsolatedStorageSettings: kept in memory for the life of the process.
using System.Collections.Generic;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings : Dictionary<string, object>
    {
        private static readonly IsolatedStorageSettings _applicationSettings = new IsolatedStorageSettings();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                return _applicationSettings;
            }
        }

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }
    }
}
