/*
 * Returns the SoundAsset for a track name, or null for an empty name or a missing object or
 * component.
 */
using Assets.Core.Model.Common.Settings;
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Sound;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard.Helpers
{
	public static class WizardSoundLoader
	{
		private const string ResourcePath = "Prefabs/Controls/Wizard/Sound/";
		public static SoundAsset GetAudioClip(string track, bool localPrefab = false)
		{
			if (string.IsNullOrEmpty(track))
			{
				return null;
			}
			var current = LanguageHelper.GetCurrentLocaleShortName();
			// With localPrefab set, the prefab is read from ResourcePath plus the current locale
			// folder plus the track. Otherwise the bundle is asked for the bare track name.
			var localPath = string.Format("{0}{1}/{2}", ResourcePath, current, track);
			var obj = localPrefab ? Resources.Load<GameObject>(localPath) : AppView.Bundles.GetGameObject(track);
			if (obj != null)
			{
				return obj.GetComponent<SoundAsset>();
			}
			return null;
		}
	}
}
