/*
 * Builds, on first use, one list of game features that unlock at given user levels, each with
 * flags for the screens that show it, and resolves a display name and description for each
 * feature. The first read of Instance creates the helper and fills the list from app feature
 * settings and static data. Those sources are the feature settings, external slots and buildings,
 * scene object sale and build requirements, and the wisdom skill tree. The list is sorted by
 * unlock level before it is stored. GetNameAndDescription chooses by kind: scene objects and
 * external buildings look up static type data by TypeId, wisdom skills read skill data, and the
 * other kinds use localized text keys.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo.Wisdom;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Helpers.OpenedFeature
{
	/// <summary>
	/// Holds one unlock entry. What TypeId means depends on Kind: a scene object type id, an
	/// external building type id stored as int, or a wisdom skill id. ObjectLevel is the 1-based
	/// level of a scene object, and it stays 0 when the constructor used does not set it.
	/// </summary>
	public class OpenedFeature
	{
		public readonly OpenedFeatureKindId Kind;
		public readonly int ByUserLevel;
		public readonly int ObjectLevel;
		public readonly int TypeId;

		public readonly bool ShowInOpenedFeaturePopup;
		public readonly bool ShowInProfileInfo;
		public readonly bool ShowInLevelUpPopup;

		/// <summary>
		/// Used for kinds with no type, so TypeId and ObjectLevel stay 0. By default an entry shows
		/// in the profile and the level-up popup but not the opened-feature popup.
		/// </summary>
		public OpenedFeature(OpenedFeatureKindId kind, int userLevel, bool showInProfileInfo = true, bool showInOpenedFeaturePopup = false, bool showInLevelUpPopup = true)
		{
			Kind = kind;
			ByUserLevel = userLevel;
			ShowInProfileInfo = showInProfileInfo;
			ShowInOpenedFeaturePopup = showInOpenedFeaturePopup;
			ShowInLevelUpPopup = showInLevelUpPopup;
			ShowInProfileInfo = showInProfileInfo;
		}

		/// <summary>
		/// Used for external buildings and wisdom skills, which carry a type or skill id but no
		/// object level.
		/// </summary>
		public OpenedFeature(OpenedFeatureKindId kind, int userLevel, int typeId, bool showInProfileInfo = true, bool showInOpenedFeaturePopup = false, bool showInLevelUpPopup = true)
		{
			Kind = kind;
			ByUserLevel = userLevel;
			TypeId = typeId;
			ShowInProfileInfo = showInProfileInfo;
			ShowInOpenedFeaturePopup = showInOpenedFeaturePopup;
			ShowInLevelUpPopup = showInLevelUpPopup;
			ShowInProfileInfo = showInProfileInfo;
		}

		/// <summary>
		/// Used for scene objects, where the entry also carries a 1-based object level.
		/// </summary>
		public OpenedFeature(OpenedFeatureKindId kind, int userLevel, int objLevel, int typeId, bool showInProfileInfo = true, bool showInOpenedFeaturePopup = false, bool showInLevelUpPopup = true)
		{
			Kind = kind;
			ByUserLevel = userLevel;
			ObjectLevel = objLevel;
			TypeId = typeId;
			ShowInOpenedFeaturePopup = showInOpenedFeaturePopup;
			ShowInLevelUpPopup = showInLevelUpPopup;
			ShowInProfileInfo = showInProfileInfo;
		}

		/// <summary>
		/// Returns false with empty strings when a scene object or external building type is not
		/// found, or when the kind is not handled. Every other path sets both outputs and returns
		/// true.
		/// </summary>
		public static bool GetNameAndDescription(OpenedFeature feature, out string name, out string description)
		{
			if (feature.Kind == OpenedFeatureKindId.SceneObject)
			{
				var type = StaticData.GetObjectType(feature.TypeId);
				if (type != null)
				{
                    name = type.Name;
					// Technology types show their bonus description in place of the extended
					// description.
					description = type.IsTechnology ? type.TechnologyInfo.BonusDescription : type.DescriptionExteneded;
					return true;
				}

				name = string.Empty;
				description = string.Empty;
				return false;
			}

			if (feature.Kind == OpenedFeatureKindId.ExternalBuilding)
			{
				// TypeId is stored as int, so it is cast back to the building type id for the
				// lookup.
				var type = StaticData.Current.ExternalSlotsData.GetExternalBuildingType((ExternalBuildingTypeId)feature.TypeId);
				if (type != null)
				{
					name = type.Name;
					description = type.Description;
					return true;
				}

				name = string.Empty;
				description = string.Empty;
				return false;
			}

			switch (feature.Kind)
			{
				case OpenedFeatureKindId.SessionChest:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-sessionChest");
						description = Localizer.Instance.Localize("openedFeaturePopup-description-sessionChest");
					}
					break;
				case OpenedFeatureKindId.Events:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-events");
						description = Localizer.Instance.Localize("openedFeaturePopup-description-events");
					}
					break;
				case OpenedFeatureKindId.DailyQuests:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-dailyQuests");
						description = Localizer.Instance.Localize("openedFeaturePopup-description-dailyQuests");
					}
					break;
				case OpenedFeatureKindId.Vip:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-vip");
						description = Localizer.Instance.Localize("openedFeaturePopup-description-vip");
					}
					break;
				case OpenedFeatureKindId.StrategyUnits:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-strategyUnits");
						description = Localizer.Instance.Localize("openedFeaturePopup-description-strategyUnits");
					}
					break;
				case OpenedFeatureKindId.AdditionalContructionWorker:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-additionalContructionWorker");
						description = Localizer.Instance.Localize("openedFeaturePopup-description-additionalContructionWorker");
					}
					break;

				case OpenedFeatureKindId.AnnexesFeature:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-annexesFeature");
						description = Localizer.Instance.Localize("openedFeaturePopup-description-annexesFeature");
					}
					break;
				case OpenedFeatureKindId.ExternalSlots:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-externalSlot");
						description = Localizer.Instance.Localize("openedFeaturePopup-description-externalSlot");
					}
					break;
				case OpenedFeatureKindId.WisdomLevelsFeature:
					{
						name = Localizer.Instance.Localize("openedFeaturePopup-name-wisdomLevels");
                        description = Localizer.Instance.Localize("openedFeaturePopup-description-wisdomLevels");
					}
                    break;
				case OpenedFeatureKindId.WisdomLevel:
					{
                        // Looks up the skill by the id held in TypeId. A skill with a single bonus
                        // takes that bonus's name, and one with several bonuses takes a shared
                        // complex-skill label.
                        WisdomSkill skill = StaticData.Current.WisdomSkillsData.GetSkill(feature.TypeId);

                        if (skill.ProvidedBonuses.Count <= 1)
                            name = WisdomHelper.GetWisdomBonusName(skill.ProvidedBonuses[0].Type, false);
                        else name = Localizer.Instance.Localize("controls-WisdomBonusType-complexSkill");                        
						// A skill without visual data gets an empty description.
						description = skill.VisualData != null ? (string)skill.VisualData.Description : string.Empty;
					}
					break;
				default:
					{
						name = string.Empty;
						description = string.Empty;
						return false;
					}
			}

			return true;
		}
	}

	public class OpenedFeaturesHelper
	{
		private static OpenedFeaturesHelper _instance;
		/// <summary>
		/// Filled once when the instance is created, ordered by ByUserLevel ascending.
		/// </summary>
		public List<OpenedFeature> OpeningByUserLevelTypes;

		private OpenedFeaturesHelper()
		{
		}

		/// <summary>
		/// The list is built only on first access. Later changes to settings or static data do not
		/// change it.
		/// </summary>
		public static OpenedFeaturesHelper Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new OpenedFeaturesHelper();
					_instance.SetOpeningByUserLevelTypes();
				}

				return _instance;
			}
		}

		/// <summary>
		/// Collects entries in a local list and assigns the field only after sorting.
		/// </summary>
		private void SetOpeningByUserLevelTypes()
		{
			FeatureSettings settings = AppModel.Settings.Features;

			var newOpenedFeatures = new List<OpenedFeature>();

			// A required level of 0 or less means the feature is not level-gated, so no entry is
			// added. The checks that follow use the same rule.
			if (settings.SessionChest.RequiredUserLevel > 0)
			{
				newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.SessionChest, settings.SessionChest.RequiredUserLevel, showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: true));
			}

			if (settings.Vip.RequiredUserLevel > 0)
			{
				newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.Vip, settings.Vip.RequiredUserLevel, showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: true));
			}

			if (settings.GlobalEventsRangeLevel > 0)
			{
				newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.Events, settings.GlobalEventsRangeLevel, showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: true));
			}

			if (settings.DailyQuestsRequiredLevel > 0)
			{
				newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.DailyQuests, settings.DailyQuestsRequiredLevel, showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: true));
			}

			if (StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel > 0)
			{
				newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.StrategyUnits, StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel, showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: true));
			}

			// The value is nullable, and null means no extra worker is granted at any level.
			if (settings.GiveWorkerOnLevel != null)
			{
				newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.AdditionalContructionWorker, settings.GiveWorkerOnLevel.Value, showInProfileInfo: true, showInOpenedFeaturePopup: true, showInLevelUpPopup: true));
			}

			if (settings.ExternalSlots.BuildingsEnabled)
			{
				// The first unlock level announces the annexes feature as a whole, and each later
				// level announces one more slot. For example, levels {5, 10, 15} give
				// AnnexesFeature at 5 and ExternalSlots at 10 and 15.
				var slotLevels = settings.ExternalSlots.SlotUnlockLevels;

				for (var i = 0; i < slotLevels.Length; i++)
				{
					if (i == 0)
					{
						newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.AnnexesFeature, slotLevels[i], showInProfileInfo: true, showInOpenedFeaturePopup: true, showInLevelUpPopup: true));
					}
					else
					{
						newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.ExternalSlots, slotLevels[i], showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: true));
					}
				}

				foreach (var building in StaticData.Current.ExternalSlotsData.BuildingTypes)
				{
					// A building that unlocks at or before the first slot level stays out of the
					// level-up popup; the AnnexesFeature entry is what that popup shows for the
					// slots' opening level. With slot levels starting at 5, buildings needing
					// level 3 or 5 are hidden there, while one needing 8 is shown.
					newOpenedFeatures.Add(building.UserLevelRequired <= slotLevels[0]
						? new OpenedFeature(OpenedFeatureKindId.ExternalBuilding, building.UserLevelRequired, (int)building.TypeId, showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: false)
						: new OpenedFeature(OpenedFeatureKindId.ExternalBuilding, building.UserLevelRequired, (int)building.TypeId, showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: true)
						);

				}
			}

			foreach (var type in StaticData.Current.SceneObjectTypes)
			{
				if (type.SaleableInfo != null && type.SaleableInfo.LevelInfos != null)
				{
					// Level indexes are 0-based, so ObjectLevel stores level + 1. Technologies and
					// levels with a null or non-positive required user level are skipped.
					for (var level = 0; level < type.SaleableInfo.LevelsCount; level++)
					{
						var saleableInfo = type.SaleableInfo.LevelInfos[level];
						if (saleableInfo.RequiredUserLevel != null && saleableInfo.RequiredUserLevel > 0 && !type.IsTechnology)
						{
							newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.SceneObject, saleableInfo.RequiredUserLevel.Value, level + 1, type.Id, showInProfileInfo: true, showInOpenedFeaturePopup: true, showInLevelUpPopup: true));
						}
					}
				}

				if (type.BuildingInfo != null && type.BuildingInfo.LevelInfos != null)
				{
					// buildingId indexes the building's levels, and ObjectLevel stores buildingId
					// + 1. Each slot requirement with a positive user level adds its own entry, so
					// one level can add several entries.
					for (var buildingId = 0; buildingId < type.BuildingInfo.LevelInfos.Length; buildingId++)
					{
						var buildingLevelInfo = type.BuildingInfo.LevelInfos[buildingId];

						if (buildingLevelInfo.RequirementsBySlot == null)
							continue;

						foreach (var requirements in buildingLevelInfo.RequirementsBySlot)
						{
							var buildUseRequirement = requirements.Value;

							if (buildUseRequirement.UserLevel > 0)
							{
								newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.SceneObject, buildUseRequirement.UserLevel, buildingId + 1, type.Id, showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: true));
							}
						}
					}
				}
			}

			// Runs only when wisdom skills are enabled and skill data is loaded. Each tree key is
			// converted to a user level through GetUserLevel.
			if (AppModel.Settings.Features.WisdomSkills.Enabled && StaticData.Current.WisdomSkillsData != null)
            {
                // Stays false until the first tree entry with skills has been processed. That
                // entry's skills are kept out of the level-up popup, and it also adds the single
                // WisdomLevelsFeature entry. Skills from later entries show in the level-up popup.
                // Which entry comes first follows the tree's enumeration order.
                bool skillFeatureAdded = false;
                foreach (var pair in StaticData.Current.WisdomSkillsData.WisdomSkillTree)
                {
                    if (pair.Value.Skills == null)
                        continue;
                    var level = StaticData.Current.WisdomSkillsData.GetUserLevel(pair.Key);                                       
                    for (int i = 0; i < pair.Value.Skills.Count; i++)
                    {
                        newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.WisdomLevel, level, pair.Value.Skills[i].Id,
                            showInProfileInfo: true, showInOpenedFeaturePopup: false, showInLevelUpPopup: skillFeatureAdded));
                    }

                    if (!skillFeatureAdded)
                    {
                        newOpenedFeatures.Add(new OpenedFeature(OpenedFeatureKindId.WisdomLevelsFeature, level,
                            showInProfileInfo: true, showInOpenedFeaturePopup: true, showInLevelUpPopup: true));
                        skillFeatureAdded = true;
                    }
                }
		    }

            // List.Sort is not stable, so entries with the same unlock level may not keep the
            // order they were added in.
            newOpenedFeatures.Sort((f, s) => f.ByUserLevel.CompareTo(s.ByUserLevel));

			OpeningByUserLevelTypes = newOpenedFeatures;
		}


    }
}
