namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    /// <summary>
    /// Whether a city technology can be researched up to a level now, and if not, why.
    /// </summary>
    public enum TechnologyResearchableStates
    {
        Researchable,
        AlreadyResearched,
        InProgress,
        RequirementsMissing,
        NoSuchLevel
    }
}
