/*
 * Maps each of the four RateType values handled here to a fixed English description of what the
 * player chose after the rating prompt. Any other value throws instead of returning a text.
 */
using System;

namespace Assets.Core.Model.Common.Analytics.Data {
    public static class RateTypeHelper {
        private const string OkAfterGoodRate = "Player pressed OK and want to rate application on store";
        private const string NoAfterGoodRate = "Player pressed No and canceled store opening";
        private const string OkAfterBadRate = "Player pressed OK and want to leave feedback";
        private const string NoAfterBadRate = "Player pressed No and canceled feedback";

        public static string GetTypeName(RateType type) {
            switch (type) {
                // For both ratings, a No answer maps to a cancel text and an OK answer to going on
                // to the store (good rate) or to feedback (bad rate).
                case RateType.ExitAfterBadRate:
                    return NoAfterBadRate;
                case RateType.ExitAfterGoodRate:
                    return NoAfterGoodRate;
                case RateType.WentToStoreAfterGoodRate:
                    return OkAfterGoodRate;
                case RateType.WentToSupportAfterBadRate:
                    return OkAfterBadRate;
                default:
                    // Any value not listed above ends here, including an unnamed integer cast to
                    // RateType. It throws a plain Exception rather than returning a fallback text.
                    throw new Exception("Unknown rate type");
            }
        }
    }
}
