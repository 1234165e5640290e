/*
 * Watches an int mode property. After each non-negative change it waits for the end of the frame,
 * then tries to force-start one wizard chosen by the mode's bits. Bits are tried in the order 2,
 * 4, 8, and the first wizard that starts ends the attempt.
 */
using System.Collections;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Misc;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Helpers
{
	public class TournamentsWizardHelper : Binding
	{
		[WizardEnumsHelpers.WizardIdAsInt]
		public int StandardWizard;
		[WizardEnumsHelpers.WizardIdAsInt]
		public int StandardWizardExtended;
		[WizardEnumsHelpers.WizardIdAsInt]
		public int AllianceMission;

		private Property<int> _mode;

		protected override void Bind()
		{
			base.Bind();
			_mode = FindProperty<int>(Path);
			if (_mode == null)
			{
				return;
			}
			_mode.OnChange += OnStateChanged;
		}

		protected override void Unbind()
		{
			base.Unbind();
			if (_mode != null)
			{
				_mode.OnChange -= OnStateChanged;
			}
		}

		private void OnStateChanged()
		{
			var mode = _mode.Value;
			// Negative modes start nothing.
			if (mode < 0)
			{
				return;
			}

			StartCoroutine(DoForceStart(mode));
		}

		private IEnumerator DoForceStart(int mode)
		{
			yield return new WaitForEndOfFrame();

			// Example: mode 6 tries StandardWizard and, only if that start fails,
			// StandardWizardExtended. AllianceMission is not tried because bit 8 is clear.
			if ((mode & 2) > 0 && WizardManager.Instance.TryForceWizardStart(StandardWizard))
			{
				yield break;
			}
			if ((mode & 4) > 0 && WizardManager.Instance.TryForceWizardStart(StandardWizardExtended))
			{
				yield break;
			}
			if ((mode & 8) > 0)
			{
				WizardManager.Instance.TryForceWizardStart(AllianceMission);
			}
		}
	}
}
