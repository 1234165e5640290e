/*
 * Holds what one wisdom bonus line shows: a localized name, a formatted value and whether the
 * bonus is active. Set copies all three from a State. A State comes either from ready-made strings
 * or from a WisdomSkillBonusInfo; that path uses the multi-line name key and WisdomHelper's sign
 * rules.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo.Wisdom
{
    public class WisdomBonusContext : SimpleContext, ISettableContext<WisdomBonusContext.State>
    {
        public readonly StringProperty BonusName = new StringProperty();
        public readonly StringProperty BonusValue = new StringProperty();
        public readonly BoolProperty IsActive = new BoolProperty();

        public void Set(State state)
        {
            BonusName.Set(state.BonusName);
            BonusValue.Set(state.BonusValue);
            IsActive.Set(state.IsActive);
        }

        public class State
        {
            public string BonusName;
            public string BonusValue;
            public bool IsActive;

            public State(string name, string value, bool isActive)
            {
                BonusName = name;
                BonusValue = value;
                IsActive = isActive;
            }

            /// <summary>
            /// For example, TroopsConsumptionBonus with Percents 5 gives the value "-5%", and
            /// ConstructionAcceleration with 5 gives "+5%".
            /// </summary>
            public State(WisdomSkillBonusInfo info, bool isActive) : this(WisdomHelper.GetWisdomBonusName(info.Type, true), WisdomHelper.GetWisdomBonusValueString(info.Type, info.Percents), isActive) { }
        }
    }
}
