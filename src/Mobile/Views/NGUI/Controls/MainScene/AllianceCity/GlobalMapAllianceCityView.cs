/*
 * Shows an alliance city on the map with its image taken from the skin loading binding. A stub
 * sprite is fully opaque while the view is bound and transparent after unbind.
 */
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.Bindings;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.AllianceCity
{
	public class GlobalMapAllianceCityView : OverallMapView<GlobalMapAllianceCityContext>
	{
		public NGUIMapSkinLoadingBinding SkinLoadingBinding;
		public SpriteRenderer Stub;

		public override SpriteRenderer ImageRenderer
		{
			get
			{
				// Without a skin binding there is no image renderer.
				return SkinLoadingBinding == null ? null : SkinLoadingBinding.CurrentSkinSprite;
			}
		}

		protected override void Bind()
		{
			base.Bind();
			SetStubVisibility(true);
		}

		protected override void Unbind()
		{
			base.Unbind();
			SetStubVisibility(false);
		}

		private void SetStubVisibility(bool newValue)
		{
			if (Stub != null)
			{
				Stub.SetAlpha(newValue ? 1 : 0);
			}
		}
	}
}
