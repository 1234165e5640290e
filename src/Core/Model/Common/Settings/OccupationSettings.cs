/*
 * Builds occupation settings from the sign-in parameters. The first entry starting with "occ:"
 * carries a JSON body whose single-letter keys fill the fields below. Without such an entry, a
 * default instance with Enabled false is returned; otherwise the parsed instance is marked
 * enabled.
 */
using Assets.Core.Model.Gameplay.Login;
using Json;
using System;

namespace Assets.Core.Model.Common.Settings
{
    public class OccupationSettings
    {
        public bool Enabled;

        [JsonAttribute("u")]
        public long MaximumOccupiedUsers;

        [JsonAttribute("c")]
        public double CollectionStartDelayHours;

        [JsonAttribute("m")]
        public double MinimumCollectionPeriod;

        [JsonAttribute("n")]
        public double MaximumCollectionPeriod;

        [JsonAttribute("f")]
        public double OccupiedUserMiningCoeff;

        [JsonAttribute("h")]
        public double MaximumCollectedResourcesPerHour;

        public static OccupationSettings Create(SignInResultDto dto)
        {
            string setting = dto.SignInParameters.Find(p => p != null && p.StartsWith("occ:"));
            if (setting == null)
            {
                return new OccupationSettings();
            }

            // The first colon is the one in the prefix, so the rest is the JSON; for example,
            // "occ:{"u":5}" yields "{"u":5}".
            int idx = setting.IndexOf(':');
            string settingJson = setting.Substring(idx + 1);
            OccupationSettings occupationSettings = JsonMain.FromJsonStr<OccupationSettings>(settingJson, false);
            occupationSettings.Enabled = true;
            return occupationSettings;
        }
    }
}
