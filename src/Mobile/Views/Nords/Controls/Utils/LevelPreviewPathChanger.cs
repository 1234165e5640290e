/*
 * Once PreviewLoader finishes loading, writes CustomPath into the Path of every
 * LevelPreviewManagerBinding on the loaded instance and its children, inactive ones included; an
 * empty CustomPath leaves them unchanged.
 */
using Assets.Core.Views.Base.Common.Managing;
using Assets.Mobile.Views.Nords.Controls.Bindings;
using UnityEngine;
using System.Linq;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Controls.Utils
{
	public class LevelPreviewPathChanger : MonoBehaviour
	{
		public ModuleLoader PreviewLoader;
		public string CustomPath;

		private void Awake()
		{
			if (PreviewLoader != null)
			{
				PreviewLoader.ModuleLoaded += OnPreviewLoaded;
			}
		}

		private void OnDestroy()
		{
			if (PreviewLoader != null)
			{
				PreviewLoader.ModuleLoaded -= OnPreviewLoaded;
			}
		}

		private void OnPreviewLoaded()
		{
			if (PreviewLoader == null || PreviewLoader.Instance == null) return;

			var managers = PreviewLoader.Instance.GetComponentsInChildren<LevelPreviewManagerBinding>(true).ToList();
			
			// GetComponentsInChildren already covers the root, so a root binding is visited twice,
			// and a missing one adds null, which the loop skips.
			managers.Add(PreviewLoader.Instance.GetComponent<LevelPreviewManagerBinding>());
			
			if (string.IsNullOrEmpty(CustomPath)) return;

			foreach (var manager in managers)
			{
				if (manager != null)
				{
					manager.Path.SetPath(CustomPath);
				}
			}
		}
	}
}
