/*
 * Reacts to a quest-related boolean by forcing steps of one target wizard. Each new value cancels
 * any pending wait and, when the object is active, starts a coroutine that polls for the target
 * wizard to be active. MakeCall then picks a step from the tutorial state, the recommended-quest
 * flag, the value, and VirtualController's IndexStart. Unbind also stops the pending wait, so no
 * forced call follows unbinding.
 */
using System.Collections;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Helpers
{
	public class QuestsWizardHelepr : BooleanBinding
	{
		/// <summary>
		/// WaitForWizard tests its condition at most three times. On the first two failures count
		/// reaches 1 and 2 and a frame is yielded; on the third it reaches 3 and gives up without
		/// calling MakeCall.
		/// </summary>
		private const int WaitingLimit = 3;
		public BindingPath RecommendedQuestPath;

		public BindingPath TutorialState;

		public IIndexProvider VirtualController;

		[HeaderAttribute("Target wizard"), Space(2), WizardEnumsHelpers.WizardIdAsInt]
		public int TargetWizard;

		[HeaderAttribute("Steps for force call"), Space(2), WizardEnumsHelpers.WizardStepIdAsInt]
		public int TutorialCompleted;

		[WizardEnumsHelpers.WizardStepIdAsInt]
		public int Recommended;

		[WizardEnumsHelpers.WizardStepIdAsInt]
		public int Reward;

		private Coroutine _coroutine;

		private Property<bool> _propertyForRecommended;
		private Property<bool> _propertyForTutorial;

		protected override void RegisterPaths()
		{
			base.RegisterPaths();
			RegisterPath(ref RecommendedQuestPath);
			RegisterPath(ref TutorialState);
		}

		protected override void Bind()
		{
			base.Bind();
			_propertyForRecommended = FindProperty<bool>(RecommendedQuestPath);
			_propertyForTutorial = FindProperty<bool>(TutorialState);
		}

		protected override void OnEnabled()
		{
			base.OnEnabled();
			// OnChange is invoked on enable because ApplyNewValue ignores values that arrive while
			// the object is inactive.
			OnChange();
		}

		protected override void Unbind()
		{
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
			}
			base.Unbind();
			_propertyForRecommended = null;
			_propertyForTutorial = null;
		}

		protected override void ApplyNewValue(bool newValue)
		{
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
			}
			if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
			{
				return;
			}
			_coroutine = StartCoroutine(WaitForWizard(newValue));
		}

		private IEnumerator WaitForWizard(bool value)
		{
			var count = 0;
			while (!WizardManager.Instance.HasActiveWizard || WizardManager.Instance.ActiveWizardId != TargetWizard)
			{
				if (++count >= WaitingLimit)
				{
					yield break;
				}
				yield return null;
			}
			MakeCall(value);
		}

		private void MakeCall(bool value)
		{
			// Nothing is forced once the wizard already sits on the TutorialCompleted step.
			if (WizardManager.Instance.ActiveWizardStepId == TutorialCompleted)
			{
				return;
			}
			// Checks run in order. Tutorial flag set with a false value forces TutorialCompleted.
			// A false value with the recommended flag false closes the popup. A true value with
			// IndexStart above 1 does nothing. Otherwise Recommended is forced for false and
			// Reward for true. Example: value false, tutorial false and recommended true gives
			// Recommended.
			if (_propertyForTutorial != null && _propertyForTutorial.Value && !value)
			{
				WizardManager.Instance.MakeForceStepCall(TutorialCompleted, true);
			}
			else if (!value && _propertyForRecommended != null && !_propertyForRecommended.Value)
			{
				WizardManager.Instance.Popup.CloseSync();
			}
			else if (value && VirtualController.IndexStart > 1)
			{
				return;
			}
			else
			{
				WizardManager.Instance.MakeForceStepCall(!value ? Recommended : Reward, true);
			}
		}
	}
}
