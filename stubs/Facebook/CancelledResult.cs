// Stand-in for the Facebook SDK's call results: the one answer this stand-in gives, a call the
// user cancelled, with no error, no data and no recipients.
using System.Collections.Generic;

namespace Facebook.Unity
{
    internal class CancelledResult : ILoginResult, IGraphResult, IShareResult, IAppRequestResult, IAppLinkResult
    {
        public string Error
        {
            get { return null; }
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
