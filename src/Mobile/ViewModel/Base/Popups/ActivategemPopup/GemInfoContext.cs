using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Gems.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Helpers.Gems;

namespace Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup
{
    /// <summary>
    /// Fills the description panel of one gem at one level. Both Set overloads check the type and
    /// its GemInfo, then call FillData. The SceneObject overload treats activation as allowed and
    /// turns bonus text off. The type-and-level overload lets the caller choose activation and
    /// keeps text on. FillData writes nothing unless the level info, its bonus, its bonus type and
    /// the group list all resolve.
    /// </summary>
    public class GemInfoContext : SimpleContext, ISettableContext<SceneObject>
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty AffectedTypes = new StringProperty();
        public readonly IntProperty AffectedTypesId = new IntProperty();
        public readonly StringProperty AffectedFunction = new StringProperty();
        public readonly GemBonusContext Bonus = new GemBonusContext();
        public readonly IntProperty BonusTypeId = new IntProperty();
        public readonly IntProperty GemActivationStateId = new IntProperty();
        public readonly GemContext GemControl = new GemContext();
        public readonly IntProperty Level = new IntProperty();
        public readonly ContextList<RelatedObjItemContext> AffectedTroops = new ContextList<RelatedObjItemContext>();

        public void Set(SceneObject gem)
        {
            if (gem == null || gem.Type == null || gem.Type.GemInfo == null) return;
            FillData(gem.Type, gem.Level, true, false);
        }

        public void Set(SceneObjectType gemType, int gemLevel, bool gemActivationAllowed = true)
        {
            if (gemType == null || gemType.GemInfo == null) return;
            FillData(gemType, gemLevel, gemActivationAllowed);
        }

        private void FillData(SceneObjectType gemType, int gemLevel, bool gemActivationAllowed = true, bool showText = true)
        {
            var info = gemType.GemInfo;
            var levelInfo = info.GetLevelInfo<GemLevelInfo>(gemLevel);
            if (levelInfo == null || levelInfo.Bonus == null) return;

            var bonusType = GemsHelper.GetGemBonusType(levelInfo.Bonus);
            if (bonusType == null) return;

            var troopsTypes = GemsHelper.GetAffectedTroopGroupsList(info.AffectedTypes);
            if(troopsTypes == null) return;

            BonusTypeId.Set((int) bonusType.Value);

            // The id comes from the last group in the list, while GemBonusContext takes its icon
            // from the first. An empty list gives 0.
            AffectedTypesId.Set(troopsTypes.Count > 0 ? troopsTypes[troopsTypes.Count - 1] : 0);
            AffectedTypes.Set(GemsHelper.GetAffectedTypesString(troopsTypes));

            AffectedFunction.Set(GemsHelper.GetAffectedFunctionString(levelInfo.Bonus));

            // Each affected type id is resolved through static data, and ids with no type or no
            // troop info are dropped.
            AffectedTroops.Set(info.AffectedTypes.Select(id => StaticData.GetObjectType(id)).Where(st => st != null && st.TroopsInfo != null));
            
            GemControl.Set(new GemContext.Params { TypeId = gemType.Id, Level = gemLevel, Enabled = gemActivationAllowed });
            
            Name.Set(gemType.Name);
            Level.Set(gemLevel);
            GemActivationStateId.Set(gemActivationAllowed ? 0 : 1);

            // Passes showText on, so the nested bonus list shows text only when this panel was
            // filled by the type-and-level overload.
            Bonus.Set(gemType.Id, gemLevel, showText);
        }
    }
}
