/*
 * Sets FlipType on the UISprite of the loader's loaded root object, or on its UITexture when there
 * is no sprite. It applies at enable time when the instance already exists, otherwise when
 * ModuleLoaded fires.
 */
using Assets.Core.Views.Base.Common.Managing;
using UnityEngine;
using JetBrains.Annotations;

// ReSharper disable CheckNamespace
namespace Assets.Mobile.Views.Nords.Controls.Wizard
{
	public class SpriteFlipper : MonoBehaviour
	{
		public ModuleLoader Loader;
		public UIBasicSprite.Flip FlipType;

		protected void OnEnable()
		{
			if (Loader.Instance != null)
			{
				HandleLoadedPrefab();
			}
			else
			{
				Loader.ModuleLoaded += HandleLoadedPrefab;
			}
		}

		protected void OnDisable()
		{
			// Removing a handler that was never added, as when the instance already existed at
			// enable time, has no effect.
			Loader.ModuleLoaded -= HandleLoadedPrefab;
		}

		protected void HandleLoadedPrefab()
		{
			if (Loader == null) return;

			var pointer = Loader.Instance.GetComponent<UISprite>();

			if (pointer == null)
			{
				var pointerTexture = Loader.Instance.GetComponent<UITexture>();
				// A root with neither component is left unchanged.
				if (pointerTexture == null) return;
				pointerTexture.flip = FlipType;
			}
			else
			{
				pointer.flip = FlipType;
			}
		}
	}
}
