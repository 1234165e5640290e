/*
 * Alliance tactics block of the active-items tab. It fills buff and debuff lists from the
 * alliance's active effects and exposes a collapsible effects panel.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups.AllianceEffectsPopup;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public class EffectsItemContext : EffectsItemBaseContext
    {
        public readonly ContextList<EffectItemSimpleContext> BuffList = new ContextList<EffectItemSimpleContext>();
        public readonly ContextList<EffectItemSimpleContext> DebuffList = new ContextList<EffectItemSimpleContext>();

        public readonly IntProperty DebufProtectionCount = new IntProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly BoolProperty ShowEffects = new BoolProperty();

        /// <summary>
        /// The effects panel starts collapsed each time the context is enabled.
        /// </summary>
        protected override void OnEnabled()
        {
            ShowEffects.Set(false);
        }

        protected override void FillData(UserReadGuard user, List<AllianceTacticsEffect> effects)
        {
            // TimeToExpire feeds the base class's remaining-time text on the next normalized
            // refresh.
            TimeToExpire = AllianceTacticsHelper.GetTime(effects);
            List<EffectItemBaseContext.State> buffList, debuffList;
            AllianceTacticsHelper.FillEffectsLists(effects, out buffList, out debuffList);
            
            BuffList.Set(user, buffList);
            DebuffList.Set(user, debuffList);

            // Count is a 0/1 flag, not a total. With 2 buffs, no debuffs and DebufProtectionCount
            // 0, the sum is 2 and Count is 1; when all are zero, Count is 0.
            Count.Set(BuffList.Count + DebuffList.Count + DebufProtectionCount <= 0 ? 0 : 1);
        }

        public void OnEffectsClick()
        {
            ShowEffects.Set(!ShowEffects);
        }
    }
}
