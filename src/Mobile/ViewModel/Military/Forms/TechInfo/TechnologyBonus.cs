/*
 * Bindable view of a single bonus row: a resource flag, a resource type, a name and a preformatted
 * value string, all copied from a Params object in Set.
 */
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Military.Forms.TechInfo
{
    public class TechnologyBonus : SimpleContext, ISettableContext<TechnologyBonus.Params>
    {
        public readonly BoolProperty IsResource = new BoolProperty();
        public readonly IntProperty ResourceType = new IntProperty();
        public readonly StringProperty BonusName = new StringProperty();
        public readonly StringProperty Bonus = new StringProperty();

        public void Set(Params value)
        {
            IsResource.Set(value.IsResource);
            // The enum is stored as its integer value, so resource types bind as numbers.
            ResourceType.Set((int)value.ResourceType);
            BonusName.Set(value.BonusName);
            Bonus.Set(value.CurrentValue);
        }

        /// <summary>
        /// Plain data built by GetItems in the level info contexts. CurrentValue is already
        /// formatted text, and BonusName can be null.
        /// </summary>
        public class Params
        {
            public bool IsResource;
            public string BonusName;
            public string CurrentValue;
            public ResourceTypeId ResourceType;
        }
    }
}
