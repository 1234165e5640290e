/*
 * Form wrapper for renaming: Initialize sets the localized title and switches the nested
 * ChangeNameContext into form mode.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo {
	public class ChangeNameFormContext : FormContext {
		public readonly ChangeNameContext ChangeName = new ChangeNameContext();
		protected override void Initialize(Core.Model.Gameplay.UserReadGuard user) {
			TitleText.SetLocalizedValue("forms-changeName-title");
			ChangeName.Set(true);
		}
	}
}
