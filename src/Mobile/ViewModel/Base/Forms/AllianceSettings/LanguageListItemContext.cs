using System;
using Assets.Core.Model.Common.Settings;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceSettings
{
    /// <summary>
    /// One language in a language list; a click hands the language to the list's owner.
    /// </summary>
    public class LanguageListItemContext : SimpleContext, ISettableContext<LanguageListItemContext.State>
    {
        public class State
        {
            public Language Language;
            public bool Selected;
            public Action<Language> OnItemClick;
        }

        public readonly StringProperty LanguageName = new StringProperty();
        public readonly BoolProperty ItemSelected = new BoolProperty();

        /// <summary>
        /// The list's owner clears it when it stops listening.
        /// </summary>
        public Action<Language> OnItemClick;

        public Language LanguageValue { get; private set; }

        public void Set(State state)
        {
            LanguageValue = state.Language;
            OnItemClick = state.OnItemClick;
            ItemSelected.Set(state.Selected);

            // A language without a localized name shows an empty label.
            string name;
            LanguageName.Set(LanguageHelper.LanguagesLocalizedNames.TryGetValue((int) state.Language, out name) ? name : string.Empty);
        }

        public void OnClick()
        {
            if (OnItemClick != null)
                OnItemClick(LanguageValue);
        }
    }
}
