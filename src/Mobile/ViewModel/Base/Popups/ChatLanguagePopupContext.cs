/*
 * Lists the enabled languages with the regional chat's current one selected. A click stores the
 * chosen locale in the user's chat settings and closes the popup.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceSettings;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Picks the language of the regional chat room. The choice is kept in the user's chat
    /// settings, which go to the server with the next request.
    /// </summary>
    public class ChatLanguagePopupContext : PopupContext
    {
        public readonly ContextList<LanguageListItemContext> Languages = new ContextList<LanguageListItemContext>();

        /// <summary>
        /// The list is rebuilt each time the popup is enabled. The current language is read from
        /// the main scene's chat context.
        /// </summary>
        protected override void OnEnabled()
        {
            var current = AppViewModel<MainSceneManager>.Impl.Context.Chat.RegionalChatLanaguage.Value;

            Languages.Set(AppModel.Settings.GetEnabledLanguages().Select(l => new LanguageListItemContext.State
            {
                Language = l,
                Selected = l == current,
                OnItemClick = OnLanguageClick
            }).ToList());
        }

        private void OnLanguageClick(Language language)
        {
            using (var user = AppModel.EditUser())
            {
                // A user with no chat settings yet gets new ones, so the choice is kept either
                // way.
                var settings = user.ChatSettings.Get() ?? new UserChatSettings();
                settings.SelectedRegionalChat = language.ToLocale();
                user.ChatSettings.Update(settings);
            }

            ClosePopup();
        }
    }
}
