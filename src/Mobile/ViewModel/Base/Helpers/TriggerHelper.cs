/*
 * Builds localization keys for trigger pack names and descriptions by appending the trigger event
 * type number to fixed prefixes, then looks the keys up through the shared localizer; type 4, for
 * example, gives the key triggerPack-name4.
 */
using Assets.Core.Model.Common.Localization;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class TriggerHelper
    {
        private const string NameKeyFormat = "triggerPack-name{0}";
        private const string DescriptionKeyFormat = "triggerPack-description{0}";

        public static string GetTriggerPackName(int triggerEventType)
        {
            return Localizer.Instance.Localize(string.Format(NameKeyFormat, triggerEventType));
        }

        public static string GetTriggerPackDescription(int triggerEventType)
        {
            return Localizer.Instance.Localize(string.Format(DescriptionKeyFormat, triggerEventType));
        }
    }
}
