/*
 * Opens a help popup on click, using two localized keys read from Path and ExtraPath. Default
 * builds a WizardStepUIState for the wizard popup with locked UI, full shade and the big
 * assistant. SimpleType opens a plain popup with the combined text. Both properties must be bound,
 * or the click does nothing.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Helpers
{
	public class WizardFormHelper : Binding
	{
		public enum ViewTypes
		{
			Default,
			SimpleType
		}

		public BindingPath ExtraPath;

		public bool ShowExtraText;

		public bool ShowGirl = true;

		public ViewTypes Type;

		protected Property<string> _key;

		protected Property<string> _extraKey;

		protected override void RegisterPaths()
		{
			base.RegisterPaths();
			RegisterPath(ref ExtraPath);
		}

		protected override void Bind()
		{
			_key = FindProperty<string>(Path);
			_extraKey = FindProperty<string>(ExtraPath);
		}

		protected override void Unbind()
		{
			_key = null;
			_extraKey = null;
		}

		protected void OnClick()
		{
			// A missing property makes the click a no-op, even when its value would be empty.
			if (_key == null || _extraKey == null)
			{
				return;
			}
			string extraTextLocalized;

			switch (Type)
			{
				case ViewTypes.Default:
					// A null or empty extra key yields empty extra text instead of localizing an
					// empty key.
					extraTextLocalized = !string.IsNullOrEmpty(_extraKey.Value) ? Localizer.Instance.Localize(_extraKey.Value) : string.Empty;
					var state = new WizardStepUIState
					{
						Text = Localizer.Instance.Localize(_key.Value),
						LockUi = true,
						ShowFullShade = true,
						ShowCloseButton = true,
						ShowBigAssistant = true,
						ShowExtraText = ShowExtraText,
						ShowGirl = ShowGirl,
						ExtraText = extraTextLocalized
					};
					WizardManager.Instance.Popup.Open(state);
					break;
				case ViewTypes.SimpleType:
					// A null or empty main key is not localized and uses "{1}", so only the extra text
					// shows. Otherwise the result is "main \n\n extra".
					AppViewModel.Popups.Open(PopupType.FormWizardHelperSimplePopup, string.Format(!string.IsNullOrEmpty(_key.Value) ? "{0} \n\n {1}" : "{1}", !string.IsNullOrEmpty(_key.Value) ? Localizer.Instance.Localize(_key.Value) : string.Empty, Localizer.Instance.Localize(_extraKey.Value)));
					break;
			}
		}
	}
}
