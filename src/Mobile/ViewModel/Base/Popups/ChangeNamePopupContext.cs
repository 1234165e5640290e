using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Popup shell around ChangeNameContext, which keeps its popup behaviour (inline alert text,
    /// plain stock count, closing this popup on success) as long as nobody calls its Set(true).
    /// </summary>
    public class ChangeNamePopupContext : PopupContext
    {
        public readonly ChangeNameContext ChangeName = new ChangeNameContext();
    }
}
