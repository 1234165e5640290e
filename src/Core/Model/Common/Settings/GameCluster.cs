using System.Collections.Generic;
using Json;
using JetBrains.Annotations;
using Assets.Core.Model.Common.Localization;

namespace Assets.Core.Model.Common.Settings
{
    /// <summary>
    /// Field names map to one-letter JSON keys. Renaming a field is harmless, but changing an
    /// attribute key breaks reading cluster data.
    /// </summary>
    [UsedImplicitly]
    public class GameCluster
    {
        #region Properties

        [JsonAttribute("i")]
        public int Id;

        [JsonAttribute("c")]
        public string Locale;

        [JsonAttribute("s")]
        public List<string> SegmentAddresses;

        [JsonAttribute("d")]
        public ClusterDetails Details;

        #endregion

        #region Nested type: ClusterDetails

        public class ClusterDetails
        {
            #region Instance fields

            [JsonAttribute("p")]
            public int Population;

            [JsonAttribute("l")]
            public string Locale;

            [JsonAttribute("n")]
            public string Name;

            #endregion
        }

        #endregion
    }

    public static class ClusterDetailsExtentions
    {
        /// <summary>
        /// Maps population 0, 1 and 2 to localized low, medium and high text. Null details or any
        /// other value give an empty string.
        /// </summary>
        public static string GetLocalizedPopulation(this GameCluster.ClusterDetails details)
        {
            if (details == null)
            {
                return string.Empty;
            }
            
            switch (details.Population)
            {
                case 0: return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-low");
                case 1: return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-medium");
                case 2: return Localizer.Instance.Localize("forms-settings-serverSelection-serverPopulation-height");
                default: return string.Empty;
            }
        }
    }
}
