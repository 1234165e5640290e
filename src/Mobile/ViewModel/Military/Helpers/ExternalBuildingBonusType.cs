/*
 * Bonus kinds for external buildings, with implicit values from Resource 0 to TroopsSpeed 6.
 */
namespace Assets.Mobile.ViewModel.Military.Helpers {
    public enum ExternalBuildingBonusType {
        Resource,
        Screws,
        Items,
        Robot,
        TroopsAttack,
        TroopsDefence,
        TroopsSpeed
    }
}
