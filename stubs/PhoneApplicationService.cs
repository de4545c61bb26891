// Stand-in for the phone's PhoneApplicationService: its State is kept in memory for the life of the process.
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        private static readonly PhoneApplicationService _current = new PhoneApplicationService();
        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public static PhoneApplicationService Current
        {
            get
            {
                return _current;
            }
        }

        public IDictionary<string, object> State
        {
            get
            {
                return _state;
            }
        }
    }
}
