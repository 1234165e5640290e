/*
 * Fills the military technology info form for one scene object: title, level, description,
 * progress, boosts, troops affected by the current level's bonuses, required objects, prices, and
 * the current and next bonus panels. SetTechInfo drives the whole refresh, calling the overridden
 * SetCommonData, SetUpgradeData and SetInstantPrice among base helpers in a fixed order. The two
 * click handlers either open the per-level info form or start an instant purchase. That purchase
 * runs BuyTechnologyCmd only after the mini-bank validation accepts the price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.TechLevelsInfo;

namespace Assets.Mobile.ViewModel.Military.Forms.TechInfo
{
    public class MilitaryTechInfoContext : TechInfoContext
    {
        public readonly BoolProperty ShowLevelsInfo = new BoolProperty();
        public readonly BoolProperty ShowInstantUpgradeControl = new BoolProperty();
        public readonly BoolProperty ShowCurrentBonus = new BoolProperty();
        public readonly ContextList<RelatedObjItemContext> DependedTroops = new ContextList<RelatedObjItemContext>();
        public readonly TechLevelInfoItemExtendedContext Current = new TechLevelInfoItemExtendedContext();
        public readonly TechLevelInfoItemExtendedContext Next = new TechLevelInfoItemExtendedContext();

        protected override void SetTechInfo(UserReadGuard user, SceneObject so)
        {
            if (so == null)
            {
                return;
            }
            // The troop list is cleared first because SetUpgradeData may return before refilling
            // it, and SetDependObjects only replaces the list when a bonus dictionary is
            // non-empty.
            DependedTroops.Clear ();

            // Level details are shown only for technologies with more than one level. This flag
            // also gates SetUpgradeData and the bonus panels below, so it must be set before them.
            ShowLevelsInfo.Set (so.Type.TechnologyInfo.LevelInfos.Length > 1);
            ShowInstantUpgradeControl.Set(AppModel.Settings.Features.InstantTechBuyingEnabled);

            Clear();

            // When the level differs from _lastLevel, OnFinish is called before the rest of the
            // form is filled.
            if (so.Level != _lastLevel)
            {
                OnFinish ();
            }

            TitleText.SetLocalizedValue("forms-techInfo-technology", so.Type.Name);

            SetProgress(user, so);
            SetBoostData(user, so);
            SetCommonData(so);
            IsDeveloped.Set(GetIsDeveloped(so));
            SetUpgradeData(so);
            SetDependedData (user, so);
            SetRequiredObjects(user, so);
            SetPriceData(user, so);
            SetBlackCrystalsInfo(so);

            // While the user's mail holds no first scroll report, this tries to complete the
            // client-side OpenAdviser quest step with the argument 4.
            if (!MailHelper.ContainsFirstScrollReport(user))
            {
                QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenAdviser, 4);
            }

            // Single-level technologies stop here and leave the Current and Next panels untouched.
            if (!ShowLevelsInfo)
            {
                return;
            }
            // Level 0 has no bonus yet, so the current panel is shown only from level 1.
            ShowCurrentBonus.Set(so.Level > 0);

            if (ShowCurrentBonus)
            {
                Current.Set (new TechLevelInfoItemBaseContext.Params ()
                            {
                                LevelInfo = so.Type.TechnologyInfo.GetLevelInfo (so.Level),
                });
            }

            // ShowNextBonus was set in SetUpgradeData above and stays true while the level is
            // below the maximum level.
            if (ShowNextBonus)
            {
                Next.Set(new TechLevelInfoItemBaseContext.Params()
                            {        LevelInfo = so.Type.TechnologyInfo.GetLevelInfo(so.NextLevel),
                });
            }
        }

        protected override void SetUpgradeData(SceneObject so)
        {
            if(!ShowLevelsInfo)
                return;

            // An unresearched technology at level 0 uses the level 1 info, so its troop bonuses
            // can still be listed.
            var currentLevel = so.Level > 0 ? so.Level : 1;
            var levelInfo = so.Type.TechnologyInfo.GetLevelInfo(currentLevel);

            ShowNextBonus.Set(so.MaxLevel > so.Level);

            // Each non-empty troop bonus dictionary replaces DependedTroops. When several exist,
            // the last one in this order decides the list: attack, defence, move speed,
            // construction speed, then credits consumption.
            if (levelInfo.TroopsAttackBonus != null)
            {
                SetDependObjects (levelInfo.TroopsAttackBonus);
            }

            if (levelInfo.TroopsDefBonus != null)
            {
                SetDependObjects (levelInfo.TroopsDefBonus);
            }

            if (levelInfo.TroopsMoveSpeedBonus != null)
            {
                SetDependObjects (levelInfo.TroopsMoveSpeedBonus);
            }

            if (levelInfo.TroopsConstructionSpeedBonus != null)
            {
                SetDependObjects (levelInfo.TroopsConstructionSpeedBonus);
            }

            if (levelInfo.TroopsCreditsConsumptionBonus != null)
            {
                SetDependObjects (levelInfo.TroopsCreditsConsumptionBonus);
            }
        }

        protected override void SetCommonData(SceneObject so)
        {
            Level.SetLocalizedValue("forms-techInfo-level", so.Level, so.MaxLevel);
            TechId.Set(so.Type.Id);
            CommonDescription.Set(so.Type.TechnologyInfo.BonusDescription);
        }

        protected override void SetSaleInfo()
        {
            SaleInfo.SetValue(new MilitaryTechnologySaleInfoContext());
        }

        protected override void SetInstantPrice(UserReadGuard user, SceneObject so, AdditionalResources additionalResources)
        {
            // The instant price is for the next level, and the missing resources come from the
            // object's Buyable state.
            Resources instantPrice = user.Shop.GetInstantPrice(so.Type, so.NextLevel);
            SaleInfo.Value.SetInstantPrice(user, instantPrice, so.Buyable.MissingResourceForInstantBuying, additionalResources);
        }

        /// <summary>
        /// Maps each dictionary key to an object type from static data and sets the troop list to
        /// those types. An empty dictionary leaves the list as it was.
        /// </summary>
        private void SetDependObjects (Dictionary <int, int> current)
        {
            if (current.Count <= 0)
            {
                return;
            }
            DependedTroops.Set (
                current.Select (entry => 
                         Assets.Core.Model.Gameplay.Static.StaticData.GetObjectType (entry.Key)
                )
            );
        }

        public void OnOpenLevelsInfo()
        {
            // Opens the levels info form for the same scene object reference this form is showing.
            AppViewModel.Forms.Open(FormType.TechLevelsInfoForm, new TechLevelsInfoContext.State
                { 
                    SceneObjectRef = CurrentState.SceneObjectRef,
            });
        }

        public void OnBuyInstantlyClick()
        {
            // The purchase command is built once, with true as its second argument. It is passed
            // both to the availability check and as the OK callback of the price validation.
            Action action = new BuyTechnologyCmd(CurrentState.SceneObjectRef, true).Execute;
            Resources instantPrice;

            // The read guard is held only for the check and the price lookup. It is disposed
            // before the mini-bank validation, which may run the command.
            using (UserReadGuard userGuard = AppModel.ReadUser())
            {
                SceneObject objectInPool = CurrentState.SceneObjectRef.Get(userGuard);

                bool canBuy = CheckConstructionAvailability(userGuard, objectInPool, action, true);

                // A failed availability check ends the purchase here, without showing the
                // mini-bank prompt.
                if (!canBuy)
                {
                    return;
                }

                instantPrice = userGuard.Shop.GetInstantPrice(objectInPool.Type, objectInPool.NextLevel);
            }

            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params()
            {
                Price = instantPrice,
                OnOkCallback = action
            });
        }
    }
}
