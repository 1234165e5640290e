/*
 * Prepares one level row for one bonus type, with an optional extra bonus beside it. When Bonus is
 * null, an empty bonus built from BonusType and SceneObjectTypeId stands in, so the row still gets
 * its type flags and a bonus child to show.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    using Core.Model.Gameplay.BuildingBonuses;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Contextes;

    public class BuildingLevelSingleBonusContext : SimpleContext, ISettableContext<BuildingLevelSingleBonusContext.Parameters>
    {
        public readonly SingleBuildingBonusContext Bonus               = new SingleBuildingBonusContext();
        public readonly SingleBuildingBonusContext ExtraBonus          = new SingleBuildingBonusContext();
        public readonly IntProperty                 Level               = new IntProperty();
        public readonly BoolProperty                IsCurrentLevel      = new BoolProperty();
        public readonly BoolProperty                IsMaxLevel          = new BoolProperty();
        public readonly BoolProperty                IsResourcesType     = new BoolProperty();
        public readonly BoolProperty                IsScrewType         = new BoolProperty();

        public virtual void Set(Parameters data)
        {
            // This substitute feeds only the type flags below. The Bonus child is set from a
            // second, separately created empty bonus.
            var bonus = data.Bonus ?? SingleBuildingBonus.GetEmptyBuildingBonus(data.BonusType, data.SceneObjectTypeId);
            this.Level.Set(data.Level);
            this.IsCurrentLevel.Set(data.IsCurrentLevel);
            // The max-level marker is suppressed on the current level. A row that is both max and
            // current shows only as current.
            this.IsMaxLevel.Set(data.IsMaxLevel && !data.IsCurrentLevel);
            this.IsResourcesType.Set(bonus.IsResourcesType || bonus.IsResourcesStorageType);
            this.IsScrewType.Set(bonus.IsScrewsStorageType);
            this.Bonus.Set(data.Bonus ?? SingleBuildingBonus.GetEmptyBuildingBonus(data.BonusType, data.SceneObjectTypeId));
            // ExtraBonus may be null here; SingleBuildingBonusContext.Set replaces null with a
            // default bonus.
            this.ExtraBonus.Set(data.ExtraBonus);
        }

        public struct Parameters
        {
            public SingleBuildingBonus           Bonus;
            public SingleBuildingBonus           ExtraBonus;
            public int                           Level;
            public int                           SceneObjectTypeId;
            public SingleBuildingBonus.BuildingBonusType BonusType;
            public bool                          IsMaxLevel;
            public bool                          IsCurrentLevel;
        }
    }
}
