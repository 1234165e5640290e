namespace Assets.Core.Model.Gameplay.Common
{
    /// <summary>
    /// Money = 0 is the default; 7 to 10 are unused below ConstructionItems = 11. Gold is no
    /// resource of this version's Resources; the reward weight tables still list it.
    /// </summary>
    public enum ResourceTypeId
    {
        Money = 0,
        Uranium = 1,
        Titanite = 2,
        GoldMoney = 3,
        Biochips = 4,
        Artifacts = 5,
        BlackCrystals = 6,

        ConstructionItems = 11,
        Gold = 12,
    }
}
