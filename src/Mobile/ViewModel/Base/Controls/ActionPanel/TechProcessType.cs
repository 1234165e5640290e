/*
 * Three tech process kinds: Research (0), Discovering and Update.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public enum TechProcessType
    {
        Research,
        Discovering,
        Update
    }
}
