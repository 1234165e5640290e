namespace Assets.Core.Model.Gameplay.Static.Data
{
    /// <summary>
    /// A skill (Id) that needs another skill at Level.
    /// </summary>
    public class SkillDependency
    {
        public int Id;

        public int Level;
    }
}
