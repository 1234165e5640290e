namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    /// <summary>
    /// Global is 0; values follow declaration order from 0 to 6.
    /// </summary>
    public enum ChatTab
    {
        Global,
        Regional,
        Alliance,
        AllianceMain,
        AllianceTrusted,
        Country,
        System
    }
}
