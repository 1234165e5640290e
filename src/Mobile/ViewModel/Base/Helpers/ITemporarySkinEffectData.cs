namespace Assets.Mobile.ViewModel.Base.Helpers
{
    /// <summary>
    /// One bonus a temporary sector skin grants: a regular effect or troops given periodically.
    /// Its rows tell the two apart by type.
    /// </summary>
    public interface ITemporarySkinEffectData
    {
    }
}
