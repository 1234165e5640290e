using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Settings;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceSettings;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Lists the enabled languages with the state's language marked. A pick closes the popup and
    /// hands the language to OnLanguageChoosen, the current one included: the caller decides what
    /// a pick changes.
    /// </summary>
    public class ChooseLanguageContext : PopupContext<ChooseLanguageContext.State>
    {
        public class State
        {
            public Language AllianceLanguage;
            public Action<Language> OnLanguageChoosen;
        }

        public readonly ContextList<LanguageListItemContext> Languages = new ContextList<LanguageListItemContext>();

        protected override void Set()
        {
            var selected = CurrentState.AllianceLanguage;
            Languages.Set(AppModel.Settings.GetEnabledLanguages().Select(language => new LanguageListItemContext.State
            {
                Language = language,
                Selected = language == selected,
                OnItemClick = OnLanguageClick
            }).ToList());
        }

        private void OnLanguageClick(Language language)
        {
            // The popup is closed first, so a callback that opens a dialog shows it on top.
            Close(false);
            if (CurrentState.OnLanguageChoosen != null)
                CurrentState.OnLanguageChoosen(language);
        }
    }
}
