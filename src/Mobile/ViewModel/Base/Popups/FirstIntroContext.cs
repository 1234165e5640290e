using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Form shown on the first start: the intro story, as the intro scene tells it before login.
    /// </summary>
    public class FirstIntroContext : FormContext
    {
        public readonly StringProperty IntroText = new StringProperty();

        protected override void OnEnabled()
        {
            // Set on every enable, so the text follows a language changed since the last opening.
            IntroText.SetLocalizedValue("controls-firstIntroPopup-introStory");
        }
    }
}
