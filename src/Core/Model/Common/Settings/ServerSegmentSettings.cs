using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Common.Settings
{
    /// <summary>
    /// URLs are built once. CurrentId must be a valid index into segmentAddresses or the
    /// constructor throws.
    /// </summary>
    public class ServerSegmentSettings
    {
        public readonly int CurrentId;
        public readonly string CurrentUrl;

        private readonly List<string> _segmentUrls;

        public ServerSegmentSettings(IEnumerable<string> segmentAddresses, int currentSegmentId, bool isProtected)
        {
            _segmentUrls = segmentAddresses.Select(a => AddressToUrl(a, isProtected)).ToList();

            CurrentId = currentSegmentId;
            CurrentUrl = _segmentUrls[CurrentId];
        }

        public int Count
        {
            get { return _segmentUrls.Count; }
        }

        public string this[int segmentId]
        {
            // -1 means the current segment, and any other id indexes the list directly.
            get { return segmentId != -1 ? _segmentUrls[segmentId] : CurrentUrl; }
        }

        public static string AddressToUrl(string address, bool isProtected)
        {
            string protocol = isProtected ? "https://" : "http://";

            return protocol + address + "/segment.ashx";
        }
    }
}
