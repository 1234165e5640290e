// Stand-in for the Facebook SDK's call results: the one answer this stand-in gives, a cancelled
// call with no data and no recipients; with an error where the call needs a logged-in user.
using System.Collections.Generic;

namespace Facebook.Unity
{
    internal class CancelledResult : ILoginResult, IGraphResult, IShareResult, IAppRequestResult, IAppLinkResult
    {
        private readonly string _error;

        public CancelledResult(string error = null)
        {
            _error = error;
        }

        public string Error
        {
            get { return _error; }
        }

        public bool Cancelled
        {
            get { return true; }
        }

        public string RawResult
        {
            get { return null; }
        }

        public IDictionary<string, object> ResultDictionary
        {
            get { return new Dictionary<string, object>(); }
        }

        public string RequestID
        {
            get { return null; }
        }

        public IEnumerable<string> To
        {
            get { return new string[0]; }
        }
    }
}
