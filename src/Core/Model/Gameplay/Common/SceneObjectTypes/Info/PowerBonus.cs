namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Attack and defense bonuses that items add to troops, summed over the items.
    /// </summary>
    public class PowerBonus
    {
        public double AttackBonus;

        public double DefenseBonus;
    }
}
