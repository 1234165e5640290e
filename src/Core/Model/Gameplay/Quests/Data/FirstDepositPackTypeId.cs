namespace Assets.Core.Model.Gameplay.Quests.Data
{ 
    /// <summary>
    /// Values follow declaration order, UnitsAttack 0 to TemporarySkin 10.
    /// </summary>
    public enum FirstDepositPackTypeId
    {
        UnitsAttack,
        UnitsDefense,
        UnitsMixed,
        Research,
        Construction,
        SpecialTroopsBoosters,
        SpecialMixedItems,
        ExtraGoldMixedItems,
        SpecialHero,
        ExtraGoldMixedUnitsAndItems,
        TemporarySkin
    }
}
