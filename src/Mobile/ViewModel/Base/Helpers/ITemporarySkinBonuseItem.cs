namespace Assets.Mobile.ViewModel.Base.Helpers
{
    /// <summary>
    /// A row that shows one bonus of a temporary sector skin.
    /// </summary>
    public interface ITemporarySkinBonuseItem
    {
    }
}
