/*
 * Slot kinds; Undefined is 0, so an uninitialised value reads as Undefined.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector
{
    public enum SectorSlotType
    {
        Undefined,
        EmptySlot,
        Building
    }
}
