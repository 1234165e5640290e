/*
 * Adds a wizard condition to native input handling: input updates stop while the current step of
 * the wizard popup blocks the screen. If no WizardManager exists on enable, subscription waits for
 * its Created event. OnDisable detaches from the popup and clears the subscribed flag, so the next
 * enable subscribes again.
 */
using Assets.Mobile.Views.Base.Controls.MainScene;
using Assets.Mobile.Views.Base.Controls.Wizard;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene {
public class WizardNativeInputHandler : NativeInputHandler {
	private bool _isSubscribed;

	private bool _canUpdate = true;

	public void OnEnable() {
	if (_isSubscribed) {
		return;
	}

	if (SingletonBehavior<WizardManager>.Instance != null) {
		Subscribe();
	}
	else if (!_isSubscribed) {
		WizardManager.Created += Subscribe;
	}
}

	public void OnDisable() {
		if (SingletonBehavior<WizardManager>.Instance == null) {
			return;
		}

		SingletonBehavior<WizardManager>.Instance.Popup.UIStateChanged -= OnUIStateChanged;
		_isSubscribed = false;
	}

	protected override bool MustUpdate() {
		return base.MustUpdate() && _canUpdate;
	}

	private void Subscribe() {
		if (SingletonBehavior<WizardManager>.Instance == null) {
			return;
		}

		_isSubscribed = true;
		SingletonBehavior<WizardManager>.Instance.Popup.UIStateChanged += OnUIStateChanged;
	}

	private void OnUIStateChanged(WizardStepUIState state) {
		// A null state counts as not blocking.
		_canUpdate = state == null || !state.BlocksScreen;
	}
}
}
