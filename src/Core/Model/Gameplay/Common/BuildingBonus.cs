/*
 * Turns the data for one building level into localized display rows, each made of a label, a
 * formatted value string, an optional suffix and an optional Resources amount. Every method reads
 * the level's BuildingLevelInfo from the SceneObjectType's BuildingInfo. GetBonus runs a fixed
 * chain of checks and returns the first one that matches, so it yields a single headline row.
 * GetMultipleBonus runs a similar chain without returning early and collects every match into a
 * list. GetExtraBonusText builds one secondary line from troop data, and HasExtraBonus and
 * HasBonus tell callers whether a result has anything to show.
 */
namespace Assets.Core.Model.Gameplay.Common
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Core.Model.Common.Collections;
    using Assets.Core.Model.Common.Localization;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Core.ViewModel.Common.Misc;

    using UnityEngine;

    #endregion

    /// <summary>
    /// Plain holder for one display row. Each field is public and set through object initializers
    /// by the static builders. An instance built with no initializer has null strings, and whether
    /// it counts as a bonus then depends on the default Resources being empty.
    /// </summary>
    public class BuildingBonus
    {
        /// <summary>
        /// Localized label of the row, taken from the Localizer by key.
        /// </summary>
        public string Name;
        /// <summary>
        /// Main formatted text such as "+10%" or "3 items". It stays null for rows that show only a
        /// Resources amount.
        /// </summary>
        public string Value;
        /// <summary>
        /// Text drawn after the value or after the resources. The caravan speed row puts the
        /// absolute speed here, and the mining acceleration row puts "%" here.
        /// </summary>
        public string PostValue;
        /// <summary>
        /// Set only by the bunker branch of GetBonus. It holds the troop power limit as text, or an
        /// empty string when that limit is missing or zero.
        /// </summary>
        public string AdditionalValue; 

        /// <summary>
        /// Starts as a new instance so it is non-null by default. Some branches replace it with a
        /// value from the level info that may be null, which is why HasBonus checks it for null.
        /// </summary>
        public Resources Resources = new Resources();

        /// <summary>
        /// The order of the checks below is the priority order, and the first matching check
        /// returns. For example, a level that has both BuildingAcceleration and CaravanQuantity
        /// yields only the building speed row. The user is read only for the alliance help check.
        /// An empty BuildingBonus means nothing matched.
        /// </summary>
        public static BuildingBonus GetBonus(UserReadGuard user, SceneObjectType type, int level)
        {
            var info = type.BuildingInfo;
            // Levels are 1-based. Level 0, or a level greater than the number of level infos,
            // returns an empty bonus. With 5 level infos, level 5 passes this guard and level 6
            // does not. Negative levels are not rejected here.
            if (info == null || info.LevelInfos.Length < level || level == 0)
            {
                return new BuildingBonus();
            }

            // The result is used below without a null check, so the guard above is what protects
            // that access.
            var levelInfo = info.GetLevelInfo<BuildingLevelInfo>(level);

            var resourcesBonus = levelInfo.Resources;
            // Read up front and used much later, after the alliance, switch and queue checks have
            // had their turn.
            var storageLimitResourcesBonus = levelInfo.StorageLimit;
            var miningAccelerationBonus = levelInfo.MiningAcceleration;
            string troopsSpeedValue;

            // ConsumptionBonusPercent is a double, so it is compared with epsilon rather than
            // zero. The financial corporation type takes this branch even when the percent is
            // zero. The value gets the fixed "- " prefix and is rounded by Unity, so 12.6 is shown
            // as "- 13%".
            if (Math.Abs(levelInfo.ConsumptionBonusPercent) > double.Epsilon || type.Id == BuildingTypeId.BuildingIdFinancialCorporation)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-reducebuildingConsumptionSpeed"),
                    Value =
                        string.Format(
                            "{0}{1}%",
                            "- ",
                            Mathf.RoundToInt((float)levelInfo.ConsumptionBonusPercent))
                };
            }

            // The senate type always takes this branch. The sign depends on the UI language: an
            // acceleration of 10 shows as "-10%" in English and "+10%" otherwise.
            if (levelInfo.BuildingAcceleration.HasValue || type.Id == BuildingTypeId.BuildingIdSenate)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-buildingSpeed"),
                    Value =
                        string.Format(
                            "{0}{1}%",
                            Localizer.IsEnglish ? "-" : "+",
                            levelInfo.BuildingAcceleration)
                };
            }

            // Resources.GetMaxValue() acts as a sentinel, and a level equal to it is not shown.
            // Only Money, Uranium and Titanite decide the match, so a level that produces only
            // other resource kinds falls through to later checks.
            if (resourcesBonus != null && !resourcesBonus.Equals(Resources.GetMaxValue()))
            {
                if (resourcesBonus.Money > 0 || resourcesBonus.Uranium > 0 || resourcesBonus.Titanite > 0)
                {
                    return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-produces"),
                        Resources = resourcesBonus,
                    };
                }
            }

            // The count is followed by a localized word for items, as in "3 items".
            if (levelInfo.CaravanQuantity.HasValue)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravans"),
                    Value = string.Format(
                        "{0} {1}",
                        levelInfo.CaravanQuantity,
                        Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-items"))
                };
            }

            if (levelInfo.CaravanCapacityPercent.HasValue)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanCapacity"),
                    Value = string.Format("+{0}%", levelInfo.CaravanCapacityPercent),
                };
            }

            // Shows the percent bonus together with the resulting absolute caravan speed in
            // brackets.
            if (levelInfo.CaravanSpeed.HasValue)
            {
                var speed = "({0} {1})";
                // Worked example: a CaravanSpeed of 25 gives 125, then a ratio of 1.25. With a
                // base StaticData caravan speed of 0.5 per second, that gives 0.625, times 60 is
                // 37.5, shown as "(37.5 <localized unit>)" in PostValue.
                var speedPercent = 100 + levelInfo.CaravanSpeed;
                var speedRatio = speedPercent / 100d;
                var speedPerSecond = StaticData.Current.CaravanSpeed * speedRatio;
                var speedKmH = speedPerSecond * 60;
                troopsSpeedValue = string.Format(speed, speedKmH, Localizer.Instance.Localize("forms-formUnitDescription_kmh"));
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanSpeed"),
                    Value = string.Format("+{0}%", levelInfo.CaravanSpeed),
                    PostValue = troopsSpeedValue,
                };
            }

            if (levelInfo.DefenceBonusPoints.HasValue)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defence"),
                    Value = string.Format("+{0}", levelInfo.DefenceBonusPoints)
                };
            }

            // Matches only when both values are present, and it shows the power limit rather than
            // the percentage. GetMultipleBonus tests only the percentage and shows that instead.
            if (levelInfo.FreeLossesResurrectionPercentAttack.HasValue && levelInfo.FreeLossesPowerLimit.HasValue)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-freeResurrectionInfo"),
                    Value = levelInfo.FreeLossesPowerLimit.Value.ToString()
                };
            }

            if (levelInfo.DefenceIntelligencePoints.HasValue)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defenceFromIntelligence"),
                    Value = string.Format("+{0}", levelInfo.DefenceIntelligencePoints)
                };
            }

            if (levelInfo.NumberOfAllies.HasValue)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-alliesMax"),
                    Value = string.Format("+{0}", levelInfo.NumberOfAllies)
                };
            }

            // The industrial radar type always takes this branch. The radius is followed by the
            // localized km word.
            if (levelInfo.MineRadarRadius.HasValue || type.Id == BuildingTypeId.BuildingIdIndustrialRadar)
            {
                var buildingBonus = new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-searchRedius"),
                    Value = string.Format("{0} {1}", levelInfo.MineRadarRadius, Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-km"))
                };
                return buildingBonus;
            }

            // Alliance help rows are considered only while the user's alliance help is enabled.
            // When it is disabled, both values are skipped and the later checks run. The member
            // limit is checked before the construction boost.
            if (user.Alliance.Help.IsEnabled)
            {
                if (levelInfo.AllianceHelpMaxMembersAbleToRespond > 0)
                {
                    var buildingBonus = new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-allianceHelpMaxMembersAbleToRespond"),
                        Value = levelInfo.AllianceHelpMaxMembersAbleToRespond.ToString()
                    };
                    return buildingBonus;
                }

                if (levelInfo.AllianceHelpMaxConstructionBoostSeconds > 0)
                {
                    var buildingBonus = new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-allianceHelpMaxConstructionBoostSeconds"),
                        Value = FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(levelInfo.AllianceHelpMaxConstructionBoostSeconds), DateFormatModes.Full)
                    };
                    return buildingBonus;
                }
            }

            // These two building types always return here, whatever else their level holds. So
            // social mines and resource bunkers never reach the queue, research, storage or troop
            // checks below.
            switch (type.Id)
            {
                case ((int)SceneObjectTypeIds.SocialMines):
                    // Non-final levels show 20% for each level above the first. Level 1 shows
                    // "+0%" and level 3 shows "+40%". The final level, where level equals the
                    // number of level infos, shows "+1 mine" instead.
                    if (type.BuildingInfo.LevelInfos.Length != level)
                    {
                        return new BuildingBonus
                        {
                            Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax1"),
                            Value = string.Format("+{0}%", (level - 1) * 20)
                        };
                    }

                    return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax2"),
                        Value = string.Format("+1 {0}", Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mine"))
                    };

                case ((int)SceneObjectTypeIds.BunkerForResources):
                    {
                        var buildingBonus = new BuildingBonus();
                        buildingBonus.Name = Localizer.Instance.Localize("forms_Bunker_resources_capacity");
                        // ProtectedResources replaces the default Resources and may carry a null
                        // through to HasBonus.
                        buildingBonus.Resources = levelInfo.ProtectedResources;
                        // AdditionalValue is filled only when the hide-troops power has a value
                        // that is not zero. Otherwise it becomes an empty string, not null.
                        buildingBonus.AdditionalValue = (levelInfo.MaxHideTroopsPower.HasValue && levelInfo.MaxHideTroopsPower.Value != 0) ? levelInfo.MaxHideTroopsPower.Value.ToString() : string.Empty;
                        return buildingBonus;
                    }
            }
            // Queue and order limits are dictionaries keyed by an int. For most buildings the key
            // is a troops group value; the spaceport uses keys 0 and 1 instead.
            var barracksTroopsQueueCountLimits = levelInfo.TroopsQueueCountLimit;
            if (!barracksTroopsQueueCountLimits.IsNullOrEmpty())
            {
                var barracksTroopsOrderSizeLimits = levelInfo.TroopsOrderSizeLimit;

                // The spaceport takes both numbers from the queue count dictionary, key 0 as the
                // queue limit and key 1 as the order limit, and does not use the order size
                // dictionary. If either key is missing, control falls through to the research
                // check and those after it.
                if (type.Id == (int)SceneObjectTypeIds.Spaceport)
                {
                    long barracksQueueLimit;
                    long barracksOrderLimit;
                    if (barracksTroopsQueueCountLimits.TryGetValue(0, out barracksQueueLimit) && barracksTroopsQueueCountLimits.TryGetValue(1, out barracksOrderLimit))
                    {
                        return new BuildingBonus
                        {
                            Name = Localizer.Instance.Localize("controls-buildingInfo-buildingBonus-barracksQueueTitle"),
                            Value = barracksOrderLimit != 0 || barracksQueueLimit != 0 ? Localizer.Instance.Localize(
                                "controls-buildingInfo-buildingBonus-spaceportQueueValue",
                                barracksQueueLimit,
                                barracksOrderLimit) : string.Empty
                        };
                    }
                }
                else
                {
                    // Other production buildings need both dictionaries. The building type is
                    // mapped to a troops group, and that group's int value is the key in both
                    // dictionaries.
                    if (!barracksTroopsOrderSizeLimits.IsNullOrEmpty())
                    {
                        TroopsGroupId? troopsGroupId;

                        switch (type.Id)
                        {
                            case ((int)SceneObjectTypeIds.ArtilleryPlant):
                                troopsGroupId = TroopsGroupId.Artillery;
                                break;

                            case ((int)SceneObjectTypeIds.TankFactory):
                                troopsGroupId = TroopsGroupId.Armoured;
                                break;

                            case ((int)SceneObjectTypeIds.Aerodrome):
                                troopsGroupId = TroopsGroupId.Aerospace;
                                break;

                            default:
                                troopsGroupId = null;
                                break;
                        }

                        long barracksQueueLimit;
                        long barracksOrderLimit;
                        // Types outside the three mapped here, or groups missing from either
                        // dictionary, produce no queue row and fall through to the later checks.
                        if (troopsGroupId.HasValue && barracksTroopsQueueCountLimits.TryGetValue((int)troopsGroupId, out barracksQueueLimit) && barracksTroopsOrderSizeLimits.TryGetValue((int)troopsGroupId, out barracksOrderLimit))
                        {
                            return new BuildingBonus
                            {
                                Name =
                                    Localizer.Instance.Localize(
                                        "controls-buildingInfo-buildingBonus-barracksQueueTitle"),
                                Value =
                                    Localizer.Instance.Localize(
                                        "controls-buildingInfo-buildingBonus-queueValue",
                                        barracksQueueLimit,
                                        barracksOrderLimit)
                            };
                        }
                    }
                }
            }

            if (levelInfo.ResearchAcceleration.HasValue)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-researchSpeed"),
                    Value = string.Format("+{0}%", levelInfo.ResearchAcceleration)
                };
            }

            // A storage limit equal to the max sentinel, or one that is empty, is not shown.
            if (storageLimitResourcesBonus != null && !storageLimitResourcesBonus.Equals(Resources.GetMaxValue()) && !storageLimitResourcesBonus.IsEmpty())
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-containingCapacity"),
                    Resources = storageLimitResourcesBonus,
                };
            }

            // Only Money, Uranium and Titanite decide the match here, as with produced resources.
            if (miningAccelerationBonus != null && !miningAccelerationBonus.Equals(Resources.GetMaxValue()))
            {
                if (miningAccelerationBonus.Money > 0 || miningAccelerationBonus.Uranium > 0 || miningAccelerationBonus.Titanite > 0)
                {
                    // The three rates are multiplied by 100 and paired with the "%" suffix in
                    // PostValue. The other four constructor positions are set to zero so that only
                    // these three appear.
                    var acceleration = new Resources(
                        0,
                        miningAccelerationBonus.Money * 100,
                        miningAccelerationBonus.Uranium * 100,
                        miningAccelerationBonus.Titanite * 100,
                        0,
                        0,
                        0);

                    return new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"),
                           PostValue = "%", 
                        Resources = acceleration,
                    };
                }
            }

            // Reached only when the earlier produces check did not match. The level's Resources is
            // shown unchanged here, even when it is null or the max sentinel.
            if (type.Id == (int)SceneObjectTypeIds.SocialStock)
            {
                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"),
                    Resources = resourcesBonus,
                };
            }

            // When the queue hours limit has entries, the queue row is shown and the acceleration
            // row is suppressed, even if acceleration data exists.
            var confirmTroopsRecruitFluid = levelInfo.TroopsQueueHoursLimit != null && levelInfo.TroopsQueueHoursLimit.Count != 0;

            if (levelInfo.TroopsAcceleration != null && levelInfo.TroopsAcceleration.Count > 0 && !confirmTroopsRecruitFluid)
            {
                // Only the first entry's value is used; its key is ignored.
                var troopsAcceleration = levelInfo.TroopsAcceleration.First();

                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsAcceleration"),
                    Value = string.Format("{0}%", troopsAcceleration.Value)
                };
            }

            if (confirmTroopsRecruitFluid)
            {
                var troopsQueueLimit = levelInfo.TroopsQueueHoursLimit.First();

                // Hours are turned into a TimeSpan and printed in the short date format. The two
                // extra flags are passed through to FormatHelper.
                var span = TimeSpan.FromHours(troopsQueueLimit.Value);
                var fluidRecruitQueue = FormatHelper.GetDateTimeString(span, DateFormatModes.Short, false, true);

                return new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsQueue"),
                    Value = fluidRecruitQueue
                };
            }

            // No check matched, so callers get a row that HasBonus reports on through its
            // Resources alone.
            return new BuildingBonus();
        }

        /// <summary>
        /// Collects every matching row in check order instead of stopping at the first. It has no
        /// user argument, so it never adds alliance help rows. It also never adds barracks or
        /// spaceport queue rows. An out-of-range level or a missing BuildingInfo gives an empty
        /// list, not null.
        /// </summary>
        public static List<BuildingBonus> GetMultipleBonus(SceneObjectType type, int level)
        {
            List<BuildingBonus> bonuses = new List<BuildingBonus>();
            var info = type.BuildingInfo;
            // Same 1-based range guard as in GetBonus.
            if (info == null || info.LevelInfos.Length < level || level == 0)
            {
                return bonuses;
            }

            var levelInfo = info.GetLevelInfo<BuildingLevelInfo>(level);

            var resourcesBonus = levelInfo.Resources;
            var storageLimitResourcesBonus = levelInfo.StorageLimit;
            var miningAccelerationBonus = levelInfo.MiningAcceleration;
            string troopsSpeedValue;

            // From here to the mining check, each row is built the same way as in GetBonus. The
            // difference is that rows accumulate, so a level can yield several of them.
            if (Math.Abs(levelInfo.ConsumptionBonusPercent) > double.Epsilon || type.Id == BuildingTypeId.BuildingIdFinancialCorporation)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-reducebuildingConsumptionSpeed"),
                    Value =
                        string.Format(
                            "{0}{1}%",
                            "- ",
                            Mathf.RoundToInt((float)levelInfo.ConsumptionBonusPercent))
                });
            }

            if (levelInfo.BuildingAcceleration.HasValue || type.Id == BuildingTypeId.BuildingIdSenate)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-buildingSpeed"),
                    Value =
                        string.Format(
                            "{0}{1}%",
                            Localizer.IsEnglish ? "-" : "+",
                            levelInfo.BuildingAcceleration)
                });
            }

            if (resourcesBonus != null && !resourcesBonus.Equals(Resources.GetMaxValue()))
            {
                if (resourcesBonus.Money > 0 || resourcesBonus.Uranium > 0 || resourcesBonus.Titanite > 0)
                {
                    bonuses.Add(new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-produces"),
                        Resources = resourcesBonus,
                    });
                }
            }

            if (levelInfo.CaravanQuantity.HasValue)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravans"),
                    Value = string.Format(
                        "{0} {1}",
                        levelInfo.CaravanQuantity,
                        Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-items"))
                });
            }

            if (levelInfo.CaravanCapacityPercent.HasValue)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanCapacity"),
                    Value = string.Format("+{0}%", levelInfo.CaravanCapacityPercent),
                });
            }

            if (levelInfo.CaravanSpeed.HasValue)
            {
                var speed = "({0} {1})";
                var speedPercent = 100 + levelInfo.CaravanSpeed;
                var speedRatio = speedPercent / 100d;
                var speedPerSecond = StaticData.Current.CaravanSpeed * speedRatio;
                var speedKmH = speedPerSecond * 60;
                troopsSpeedValue = string.Format(speed, speedKmH, Localizer.Instance.Localize("forms-formUnitDescription_kmh"));
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-caravanSpeed"),
                    Value = string.Format("+{0}%", levelInfo.CaravanSpeed),
                    PostValue = troopsSpeedValue,
                });
            }

            if (levelInfo.DefenceBonusPoints.HasValue)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defence"),
                    Value = string.Format("+{0}", levelInfo.DefenceBonusPoints)
                });
            }

            // Unlike GetBonus, this needs only the percentage and shows it as "N%". The power
            // limit is not shown.
            if (levelInfo.FreeLossesResurrectionPercentAttack.HasValue)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-freeResurrectionInfo"),
                    Value = string.Format("{0}%", levelInfo.FreeLossesResurrectionPercentAttack.Value)
                });
            }

            if (levelInfo.DefenceIntelligencePoints.HasValue)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defenceFromIntelligence"),
                    Value = string.Format("+{0}", levelInfo.DefenceIntelligencePoints)
                });
            }

            if (levelInfo.NumberOfAllies.HasValue)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-alliesMax"),
                    Value = string.Format("+{0}", levelInfo.NumberOfAllies)
                });
            }

            if (levelInfo.MineRadarRadius.HasValue || type.Id == BuildingTypeId.BuildingIdIndustrialRadar)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-searchRedius"),
                    Value = string.Format("{0} {1}", levelInfo.MineRadarRadius, Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-km"))
                });
            }

            // Same level-dependent choice as in GetBonus, written as if/else because the method
            // does not return here.
            if (type.Id == (int)SceneObjectTypeIds.SocialMines)
            {
                if (type.BuildingInfo.LevelInfos.Length != level)
                {
                    bonuses.Add(new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax1"),
                        Value = string.Format("+{0}%", (level - 1) * 20)
                    });
                }
                else
                {
                    bonuses.Add(new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mineMax2"),
                        Value = string.Format("+1 {0}", Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-mine"))
                    });
                }
            }

            // Unlike GetBonus, no AdditionalValue is set, so the troop power limit is not shown in
            // the list.
            if (type.Id == (int)SceneObjectTypeIds.BunkerForResources)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("forms_Bunker_resources_capacity"),
                    Resources = levelInfo.ProtectedResources,
                });
            }

            if (levelInfo.ResearchAcceleration.HasValue)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-researchSpeed"),
                    Value = string.Format("+{0}%", levelInfo.ResearchAcceleration)
                });
            }

            if (storageLimitResourcesBonus != null && !storageLimitResourcesBonus.Equals(Resources.GetMaxValue()) && !storageLimitResourcesBonus.IsEmpty())
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-containingCapacity"),
                    Resources = storageLimitResourcesBonus,
                });
            }

            if (miningAccelerationBonus != null && !miningAccelerationBonus.Equals(Resources.GetMaxValue()))
            {
                if (miningAccelerationBonus.Money > 0 || miningAccelerationBonus.Uranium > 0 || miningAccelerationBonus.Titanite > 0)
                {
                    var acceleration = new Resources(
                        0,
                        miningAccelerationBonus.Money * 100,
                        miningAccelerationBonus.Uranium * 100,
                        miningAccelerationBonus.Titanite * 100,
                        0,
                        0,
                        0);

                    bonuses.Add(new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"),
                        PostValue = "%",
                        Resources = acceleration,
                    });
                }
            }

            // For social stock this can add a second row with the same Resources object as the
            // produces row above, under a different label.
            if (type.Id == (int)SceneObjectTypeIds.SocialStock)
            {
                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-bonus"),
                    Resources = resourcesBonus,
                });
            }

            // An acceleration of zero adds no row. Unlike GetBonus, the acceleration row and the
            // queue hours row can both appear.
            if (levelInfo.TroopsAcceleration != null && levelInfo.TroopsAcceleration.Count > 0)
            {
                var troopsAcceleration = levelInfo.TroopsAcceleration.First();
                if (troopsAcceleration.Value != 0)
                {
                    bonuses.Add(new BuildingBonus
                    {
                        Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsAcceleration"),
                        Value = string.Format("{0}%", troopsAcceleration.Value)
                    });
                }
            }

            if (levelInfo.TroopsQueueHoursLimit != null && levelInfo.TroopsQueueHoursLimit.Count != 0)
            {
                // Only the first entry's value is used, as in GetBonus.
                var troopsQueueLimit = levelInfo.TroopsQueueHoursLimit.First();

                var span = TimeSpan.FromHours(troopsQueueLimit.Value);
                var fluidRecruitQueue = FormatHelper.GetDateTimeString(span, DateFormatModes.Short, false, true);

                bonuses.Add(new BuildingBonus
                {
                    Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-troopsQueue"),
                    Value = fluidRecruitQueue
                });
            }
            // Rows are in check order, which the view can rely on for display order.
            return bonuses;
        }

        /// <summary>
        /// Builds the full localized text just to test whether it is empty.
        /// </summary>
        public static bool HasExtraBonus(SceneObjectType sceneObject, int level)
        {
            return !string.IsNullOrEmpty(GetExtraBonusText(sceneObject, level));
        }

        /// <summary>
        /// Each later match overwrites the text from an earlier one, so only one line is returned.
        /// TroopsAcceleration wins over TroopsAttackBonus, which wins over
        /// TroopsMovedToBunkerAfterFinished. A null type, a missing BuildingInfo or a missing level
        /// gives an empty string.
        /// </summary>
        public static string GetExtraBonusText(SceneObjectType sceneObjectType, int level)
        {
            string extraBonus = string.Empty;

            if (sceneObjectType == null || sceneObjectType.BuildingInfo == null)
            {
                return extraBonus;
            }

            // Unlike the methods above, this does not check the level for range; it relies on
            // GetLevelInfo to return null for a level that does not exist.
            var levelInfo = sceneObjectType.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(level);
            if (levelInfo == null)
            {
                return extraBonus;
            }

            // This key's text takes no arguments; it only says that troops are moved once
            // construction finishes.
            if (!levelInfo.TroopsMovedToBunkerAfterFinished.IsNullOrEmpty())
            {
                extraBonus = Localizer.Instance.Localize("items-buildingLevelInfo-sentToCatacombs");
            }

            if (!levelInfo.TroopsAttackBonus.IsNullOrEmpty())
            {
                // Only the first entry's value is inserted into the localized text.
                extraBonus = Localizer.Instance.Localize(
                    "controls-buildingInfo-buildingBonus-barracksQueueExtraText-powerAcceleration",
                    levelInfo.TroopsAttackBonus.First().Value);
            }

            if (!levelInfo.TroopsAcceleration.IsNullOrEmpty())
            {
                // Same first-entry rule as the attack bonus; this text replaces any set above.
                extraBonus = Localizer.Instance.Localize(
                    "controls-buildingInfo-buildingBonus-barracksQueueExtraText-speedAcceleration",
                    levelInfo.TroopsAcceleration.First().Value);
            }

            return extraBonus;
        }

        /// <summary>
        /// True if there is a label, a value, or a non-null, non-empty Resources. PostValue and
        /// AdditionalValue alone do not count. The empty rows returned by GetBonus have null
        /// strings, so for them the answer depends on their default Resources.
        /// </summary>
        public bool HasBonus()
        {
            return !string.IsNullOrEmpty(this.Name) || !string.IsNullOrEmpty(Value) || (Resources != null && !Resources.IsEmpty());
        }
    }
}
