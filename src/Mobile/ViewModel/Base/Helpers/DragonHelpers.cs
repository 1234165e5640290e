/*
 * Orders dragon abilities for display, opens the ability selection flow, predicts resource
 * overflow from instant-resource abilities, and decides when a dragon refresh callback should run.
 * Both comparers apply the same three-level order: VIP-group types first, then higher ability
 * level first, then higher type Id first, with null types placed last. They differ only in where
 * the level comes from. CheckStoreCapacity lazily yields one overflow entry per ability whose gain
 * would exceed the user's storage limit. Each method opens its own user read guard except
 * CheckAndExecuteDragonRefreshing, which works with a guard the caller already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public class DragonHelpers
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Comparison delegate over ability type ids, with a negative result putting first earlier.
        /// The sign convention puts null types last and VIP before non-VIP. Each call opens a user
        /// read guard, so a sort runs one guard per comparison.
        /// </summary>
        public static int ActivationSelectionDragonAbilitiesComparer(int first, int second)
        {
            var firstType = StaticData.Current.DragonAbilitiesData.GetAbilityType(first);
            var secondType = StaticData.Current.DragonAbilitiesData.GetAbilityType(second);

            if (firstType == null && secondType == null)
            {
                Log.Error("Dragon ability type is null");
                return 0;
            }

            if (firstType == null)
            {
                Log.Error("Dragon ability type is null");
                return 1;
            }

            if (secondType == null)
            {
                Log.Error("Dragon ability type is null");
                return -1;
            }

            if (firstType.GroupId == AbilityGroupId.Vip && secondType.GroupId != AbilityGroupId.Vip)
            {
                return -1;
            }

            if (firstType.GroupId != AbilityGroupId.Vip && secondType.GroupId == AbilityGroupId.Vip)
            {
                return 1;
            }

            // Stays 0 when the dragon has no Abilities collection, so only the type Id tie-break
            // decides.
            int levelsDifference = 0;

            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Dragon.Abilities != null)
                {
                    int firstAbilityLevel = 0, secondAbilityLevel = 0;
                    // An active dragon takes levels from its current selection, and an id missing
                    // from that dictionary leaves its level at 0 through TryGetValue. An inactive
                    // dragon uses the owned ability's construction level, or 0 if it is not owned.
                    if (user.Dragon.IsActive())
                    {
                        if (user.Dragon.SelectedAbilitiesLevelById != null)
                        {
                            user.Dragon.SelectedAbilitiesLevelById.TryGetValue(first, out firstAbilityLevel);
                            user.Dragon.SelectedAbilitiesLevelById.TryGetValue(second, out secondAbilityLevel);
                        }
                        else
                        {
                            Log.Error("SelectedAbilitiesLevelById dictionary is null");
                        }
                    }
                    else
                    {
                        var firstAbility = user.Dragon.GetAbility(first);
                        var secondAbility = user.Dragon.GetAbility(second);

                        firstAbilityLevel = firstAbility == null ? 0 : firstAbility.ConstructionInfo.Level;
                        secondAbilityLevel = secondAbility == null ? 0 : secondAbility.ConstructionInfo.Level;
                    }

                    // Reversed operands give descending order. For example, first at level 3 and
                    // second at level 5 gives 5.CompareTo(3) = 1, so first sorts after second.
                    levelsDifference = secondAbilityLevel.CompareTo(firstAbilityLevel);
                }
            }

            // Equal levels fall back to descending type Id, again by comparing second against
            // first.
            return levelsDifference != 0 ? levelsDifference : secondType.Id.CompareTo(firstType.Id);
        }

        /// <summary>
        /// Same ordering as ActivationSelectionDragonAbilitiesComparer, but for Ability objects,
        /// whose own ConstructionInfo.Level is used whatever the dragon's active state. Null
        /// abilities sort after non-null ones.
        /// </summary>
        public static int DragonAbilitiesComparer(Ability first, Ability second)
        {
            if (first == second) return 0;
            if (first == null) return 1;
            if (second == null) return -1;

            var firstType = first.AbilityType;
            var secondType = second.AbilityType;

            if (firstType == null && secondType == null)
            {
                Log.Error("Dragon ability type is null");
                return 0;
            }

            if (firstType == null)
            {
                Log.Error("Dragon ability type is null");
                return 1;
            }

            if (secondType == null)
            {
                Log.Error("Dragon ability type is null");
                return -1;
            }

            if (firstType.GroupId == AbilityGroupId.Vip && secondType.GroupId != AbilityGroupId.Vip)
            {
                return -1;
            }

            if (firstType.GroupId != AbilityGroupId.Vip && secondType.GroupId == AbilityGroupId.Vip)
            {
                return 1;
            }

            int levelsDifference = 0;

            // The guard only checks that the dragon has an Abilities collection. If it does not,
            // levels are ignored and the comparison falls through to type Id.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Dragon.Abilities != null)
                {
                    var firstAbilityLevel = first.ConstructionInfo.Level;
                    var secondAbilityLevel = second.ConstructionInfo.Level;

                    levelsDifference = secondAbilityLevel.CompareTo(firstAbilityLevel);
                }
            }

            return levelsDifference != 0 ? levelsDifference : secondType.Id.CompareTo(firstType.Id);
        }

        /// <summary>
        /// The flag is copied out so the user guard is disposed before any form or popup opens.
        /// </summary>
        public static void OpenSelectAbilitiesForm()
        {
            bool hasActivableAbilites;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                hasActivableAbilites = user.Dragon.GetActivableAbilities(true).Any();
            }
            if (hasActivableAbilites)
            {
                // ResetSelection makes the selection form start without a previous choice.
                AppViewModel.Forms.Open(global::Assets.Core.ViewModel.FormType.DragonAbilitiesSelectForm, new DragonAbilitiesSelectContext.State
                {
                    ResetSelection = true
                });
            }
            else
            {
                AppViewModel.Popups.Open(
                    global::Assets.Core.ViewModel.PopupType.AlertPopup,
                    new global::Assets.Core.ViewModel.Common.Contextes.States.AlertPopupContextState
                    {
                        // With no activable abilities, offers to go to the abilities tree. Yes or
                        // Ok opens the dragon info form on that tab, and any other result just
                        // closes the popup.
                        Buttons = DialogResult.Yes | DialogResult.No,
                        Message = Localizer.Instance.Localize("popup-dragonInfo-noAbilitiesGoToTree"),
                        IsCancellable = true,
                        OnDialogResult = (result) =>
                        {
                            if (result == DialogResult.Yes
                                || result == DialogResult.Ok)
                            {
                                AppViewModel.Forms.Open(global::Assets.Core.ViewModel.FormType.DragonInfoForm,
                                                        new Forms.Dragon.DragonInfoContext.State(
                                                            Forms.Dragon.DragonInfoContext.Tab.AbilitiesTree));
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Iterator method, so nothing runs until enumeration starts. The user guard stays open
        /// until enumeration finishes or the enumerator is disposed. Each ability must have a
        /// non-null AbilityType and a 1-based ConstructionInfo.Level within LevelInfos.
        /// </summary>
        public static IEnumerable<LostResourcesParams> CheckStoreCapacity(IEnumerable<Ability> abilities, bool formatString = false)
        {
            var lz = Localizer.Instance;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                foreach (var ability in abilities)
                {
                    var lostResource = new LostResourcesParams
                    {
                        Res = new Core.Model.Gameplay.Common.Resources()
                    };
                    // The bonus effect value is truncated to int, and abilities granting nothing
                    // are skipped.
                    var resCount = (int)ability.AbilityType.LevelInfos[ability.ConstructionInfo.Level - 1].Bonus.EffectValue;
                    if (resCount <= 0) continue;
                    var format = "{0} {1}";
                    int overflowRes;
                    string resource;
                    switch (ability.AbilityType.EffectTypeId)
                    {
                        case AbilityEffectTypeId.MoneyInstantly:
                            // Overflow is current plus gain minus limit. For example, 900 money
                            // plus a 300 gain against a 1000 limit gives 200 lost, and the entry
                            // is skipped when the result is 0 or below.
                            lostResource.Res.Money = user.Resources.Raw.Money + resCount - user.Resources.ResourcesLimit.Money;
                            overflowRes = (int)lostResource.Res.Money;
                            if (lostResource.Res.Money <= 0) continue;
                            lostResource.BuildingName = StaticData.GetObjectType(BuildingTypeId.BuildingIdBank).Name;
                            // With formatString, both the building name and the "{0} {1}" message
                            // format are wrapped in the localized colour-code text for that
                            // resource.
                            if (formatString) lostResource.BuildingName = string.Format(lz.Localize("controls-textColorCode-moneyColor_2"), lostResource.BuildingName);
                            if (formatString) format = Localizer.Instance.Localize("controls-textColorCode-moneyColor_2", format);
                            resource = Localizer.Instance.Localize("forms-blackMarket-resourceKit-meat");
                            break;
                        case AbilityEffectTypeId.TitaniteInstantly:
                            lostResource.Res.Titanite = user.Resources.Raw.Titanite + resCount - user.Resources.ResourcesLimit.Titanite;
                            overflowRes = (int)lostResource.Res.Titanite;
                            if (lostResource.Res.Titanite <= 0) continue;
                            lostResource.BuildingName = StaticData.GetObjectType(BuildingTypeId.BuildingIdWarehouse).Name;
                            if (formatString) lostResource.BuildingName = string.Format(lz.Localize("controls-textColorCode-titaniteColor_2"), lostResource.BuildingName);
                            if (formatString) format = Localizer.Instance.Localize("controls-textColorCode-titaniteColor_2", format);
                            resource = Localizer.Instance.Localize("forms-blackMarket-resourceKit-steel");
                            break;
                        case AbilityEffectTypeId.UraniumInstantly:
                            lostResource.Res.Uranium = user.Resources.Raw.Uranium + resCount - user.Resources.ResourcesLimit.Uranium;
                            overflowRes = (int)lostResource.Res.Uranium;
                            if (lostResource.Res.Uranium <= 0) continue;
                            lostResource.BuildingName = StaticData.GetObjectType(BuildingTypeId.BuildingIdWarehouse).Name;
                            if (formatString) lostResource.BuildingName = string.Format(lz.Localize("controls-textColorCode-uraniumColor_2"), lostResource.BuildingName);
                            if (formatString) format = Localizer.Instance.Localize("controls-textColorCode-uraniumColor_2", format);
                            resource = Localizer.Instance.Localize("forms-blackMarket-resourceKit-gold");
                            break;
                        // Effect types other than the three instant-resource ones produce no
                        // entry.
                        default:
                            continue;
                    }
                    // The message reads as the lost amount followed by the localized resource
                    // name.
                    lostResource.Message = string.Format(format, overflowRes, resource);
                    yield return lostResource;
                }
            }
        }

        /// <summary>
        /// Runs execute on one of two paths. The first is a day-change refresh when the daily fight
        /// limit has been reached. The second is a hit refresh, which needs all of these at once:
        /// HitsCount is 0, no refresh seconds remain, the limit is not reached, and the monster has
        /// non-zero health. currentDate is only written on the day-change path, so the caller's
        /// stored date advances once per server day.
        /// </summary>
        public static void CheckAndExecuteDragonRefreshing(UserReadGuard user, ref DateTime currentDate, Action execute)
        {
            var shouldRefresh = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay;
            if (shouldRefresh)
            {
                // Compares calendar days only, against server UTC time rather than device time.
                if (currentDate.Date != AppModel.ServerTime.UtcNow.Date)
                {
                    currentDate = AppModel.ServerTime.UtcNow;
                    if (execute != null)
                        execute();
                    return;
                }
            }

            var bossIsAlive = user.Dragon.HitsCount == 0;
            if (!bossIsAlive) return;

            var fraction = user.Dragon.GetLeftHitsRefreshSeconds();
            if (fraction > 0) return;

            // Once the fight limit is reached, only the day-change path above can trigger execute.
            if (shouldRefresh) return;

            var health = user.Dragon.GetCurrentMonsterHealth();
            // Health is treated as zero within double.Epsilon, so no refresh happens once the
            // monster is effectively dead.
            var healthIsZero = Math.Abs(health) <= double.Epsilon;
            if (healthIsZero) return;

            if (execute != null)
                execute();
        }
    }
}
