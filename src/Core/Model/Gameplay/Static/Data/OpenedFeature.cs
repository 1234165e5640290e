/*
 * Describes a feature unlocked at a user level and how to show it: as a scene object with level,
 * type and optional slot, or as one of several other kinds. Display flags choose the popups and
 * profile areas it appears in. GetNameAndDescription resolves display texts from the object type
 * data or from localization keys for the other kinds. It reports whether texts were found.
 */
using Assets.Core.Model.Common.Localization;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class OpenedFeature {
        public readonly OpenedFeatureKindId Kind;
        public readonly int ByUserLevel;
        public readonly int ObjectLevel;
        public readonly int TypeId;
        public readonly int? OnSlotId;
        public readonly bool ShowInOpenedFeaturePopup;
        public readonly bool ShowInProfileInfo;
        public readonly bool ShowInLevelUpPopup;

        /// <summary>
        /// Scene-object form: ShowInProfileInfo is always true, and the opened-feature popup is off
        /// unless requested.
        /// </summary>
        public OpenedFeature(int userLevel, int objLevel, int typeId, int? slotId = null, bool showInOpenedFeaturePopup = false, bool showInLevelUpPopup = true) {

            Kind = OpenedFeatureKindId.SceneObject;
            ByUserLevel = userLevel;
            ObjectLevel = objLevel;
            TypeId = typeId;
            OnSlotId = slotId;
            ShowInOpenedFeaturePopup = showInOpenedFeaturePopup;
            ShowInLevelUpPopup = showInLevelUpPopup;
            ShowInProfileInfo = true;
        }

        /// <summary>
        /// Kind form: ObjectLevel and TypeId stay 0, OnSlotId stays null, and
        /// ShowInOpenedFeaturePopup is always true.
        /// </summary>
        public OpenedFeature(OpenedFeatureKindId kind, int userLevel, bool showInProfileInfo = true, bool showInLevelUpPopup = true) {
            Kind = kind;
            ByUserLevel = userLevel;
            ShowInProfileInfo = showInProfileInfo;
            ShowInLevelUpPopup = showInLevelUpPopup;
            ShowInOpenedFeaturePopup = true;


        }

        /// <summary>
        /// Returns true with filled texts when the feature is known. Otherwise it returns false
        /// with both outputs empty, so callers can skip unknown features.
        /// </summary>
        public static bool GetNameAndDescription(OpenedFeature feature, out string name, out string description) {
            if (feature.Kind == OpenedFeatureKindId.SceneObject) {
                var objType = StaticData.GetObjectType(feature.TypeId);
                if (objType != null) {
                    name = objType.Name;
                    // Technologies show their bonus description; other object types show the
                    // extended description.
                    description = (objType.IsTechnology) ? objType.TechnologyInfo.BonusDescription : objType.DescriptionExteneded;

                    return true;    
                }

                name = string.Empty;
                description = string.Empty;
                return false;
                
            }

            // Each listed kind reads a fixed pair of localization keys; the default branch covers
            // all other kinds.
            switch (feature.Kind) {

                case OpenedFeatureKindId.SessionChest:
                    name = Localizer.Instance.Localize("openedFeaturePopup-name-sessionChest");
                    description = Localizer.Instance.Localize("openedFeaturePopup-description-sessionChest");
                    break;

                case OpenedFeatureKindId.Events:
                    name = Localizer.Instance.Localize("openedFeaturePopup-name-events");
                    description = Localizer.Instance.Localize("openedFeaturePopup-description-events");
                    break;

                case OpenedFeatureKindId.DailyQuests:
                    name = Localizer.Instance.Localize("openedFeaturePopup-name-dailyQuests");
                    description = Localizer.Instance.Localize("openedFeaturePopup-description-dailyQuests");
                    break;

                case OpenedFeatureKindId.Vip:
                    name = Localizer.Instance.Localize("openedFeaturePopup-name-vip");
                    description = Localizer.Instance.Localize("openedFeaturePopup-description-vip");
                    break;

                case OpenedFeatureKindId.StrategyUnits:
                    name = Localizer.Instance.Localize("openedFeaturePopup-name-strategyUnits");
                    description = Localizer.Instance.Localize("openedFeaturePopup-description-strategyUnits");
                    break;

                case OpenedFeatureKindId.AdditionalContructionWorker:
                    name = Localizer.Instance.Localize("openedFeaturePopup-name-additionalContructionWorker");
                    description = Localizer.Instance.Localize("openedFeaturePopup-description-additionalContructionWorker");
                    break;

                default:
                    name = string.Empty;
                    description = string.Empty;
                    return false;
            }

            return true;
        }
    }
}
