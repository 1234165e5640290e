/*
 * Fills the bindable properties for one building level from a Parameters struct: the level number,
 * the current and max flags, and the bonuses. Set writes everything in one pass. It filters the
 * same source list twice, once for regular bonuses and once for visible extra bonuses.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    using System.Collections.Generic;
    using System.Linq;
    using Core.Model.Gameplay.BuildingBonuses;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Contextes;

    public class BuildingLevelContext : SimpleContext, ISettableContext<BuildingLevelContext.Parameters>
    {
        public readonly IntProperty      Level            = new IntProperty();
        public readonly BoolProperty     IsCurrentLevel   = new BoolProperty();
        public readonly BoolProperty     IsMaxLevel       = new BoolProperty();
        public readonly ContextList<SingleBuildingBonusContext> Bonuses = new ContextList<SingleBuildingBonusContext>();
        public readonly ContextList<SingleBuildingBonusContext> ExtraBonuses = new ContextList<SingleBuildingBonusContext>();

        public void Set(Parameters data)
        {
            this.Level.Set(data.Level);
            this.IsCurrentLevel.Set(data.IsCurrentLevel);
            this.IsMaxLevel.Set(data.IsMaxLevel);
            // Regular bonuses are those not flagged as extra, and hidden ones are kept here,
            // unlike in ExtraBonuses. A null BonusesList makes Where throw.
            this.Bonuses.Set(data.BonusesList.Where(b => !b.IsExtraBonus));
            this.ExtraBonuses.Set(data.BonusesList.Where(b => b.IsExtraBonus && !b.IsHidden));
        }

        public struct Parameters
        {
            public int                Level;
            public bool               IsCurrentLevel;
            public bool               IsMaxLevel;
            public List<SingleBuildingBonus> BonusesList;
        }
    }
}
