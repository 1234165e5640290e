/*
 * Turns a deep link URL's query string into typed fields. Key t gives the target, f the form
 * target, b the battle id, and c and e the current and new email. The presence of r or rp sets the
 * restart flag and the clear-password flag.
 */
using System.Collections.Specialized;
using Assets.Core.Dependencies.Helpers;

namespace Assets.Core.Model.Gameplay.DeepLinking
{
    public class DeepLinkData
    {
        public DeepLinkTarget Target;
        public int FormTarget;
        public string BattleId;
        public string CurrentEmail;
        public string NewEmail;
        public bool Restart;
        public bool ClearPassword;

        public static DeepLinkData CreateFromUrlData(string url)
        {
            NameValueCollection input = LaunchParamsProcessing.ParseQueryString(url);
            var deepLinkData = new DeepLinkData();
            string byKey = null;
            byKey = input.Get("t");
            int target;
            // A missing or unparsable t leaves Target at its default enum value.
            if (!string.IsNullOrEmpty(byKey) && int.TryParse(byKey, out target))
            {
                deepLinkData.Target = (DeepLinkTarget)target;
            }
            byKey = input.Get("f");
            if (!string.IsNullOrEmpty(byKey))
            {
                // TryParse writes 0 when it fails, so a non-numeric f gives FormTarget 0.
                int.TryParse(byKey, out deepLinkData.FormTarget);
            }
            deepLinkData.BattleId = input.Get("b");
            deepLinkData.CurrentEmail = input.Get("c");
            deepLinkData.NewEmail = input.Get("e");
            // Any non-empty value sets the flag, so r=0 still means restart.
            deepLinkData.Restart = !string.IsNullOrEmpty(input.Get("r"));
            deepLinkData.ClearPassword = !string.IsNullOrEmpty(input.Get("rp"));
            return deepLinkData;
        }
    }
}
