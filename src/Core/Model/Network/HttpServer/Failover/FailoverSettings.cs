/*
 * Builds failover settings from the sign-in parameters: the first entry starting with "failover:"
 * has its remainder parsed as JSON, and with no such entry the defaults are returned.
 */
using System;
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Network.HttpServer.Failover
{
    public class FailoverSettings
    {
        [JsonAttribute("e")]
        public bool ExtendedReadTimeoutEnabled;
        [JsonAttribute("t")]
        public int[] Timeouts;

        public static FailoverSettings Create(SignInResultDto dto)
        {
            var failoverStartMarker = dto.SignInParameters.Find(p => p != null && p.StartsWith("failover:"));
            if (failoverStartMarker == null)
            {
                return new FailoverSettings();
            }

            // IndexOf finds the colon of the prefix itself, so for "failover:{...}" everything
            // after that first colon is parsed.
            var divider = failoverStartMarker.IndexOf(':');
            var failoverSettingsJson = failoverStartMarker.Substring(divider + 1);
            var settings = JsonMain.FromJsonStr<FailoverSettings>(failoverSettingsJson, false);
            return settings;
        }
    }
}
