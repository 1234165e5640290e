/*
 * Shows an alliance city place on the global map. Position changes from the context only set a
 * dirty flag, and LateUpdate applies the latest position at most once per frame. A click on the
 * image opens the context's menu and scrolls the map to the place.
 */
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map;
using Assets.Mobile.Views.NGUI.Controls.MainScene.Map.Controls;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.AllianceCity
{
	public class GlobalMapAllianceCityPlaceView : NGUIGlobalMapItemView<GlobalMapAllianceCityPlaceContext>
	{
		public SpriteRenderer Image;
		private bool _positionDirty;

		public override SpriteRenderer ImageRenderer
		{
			get { return Image; }
		}

		public override Vector2 ImageSize
		{
			get
			{
				// Falls back to the default sector size when no renderer is assigned, and uses the
				// sprite's rect size otherwise.
				return Image == null ? GlobalMapUtils.DefaultSectorSizeVec2 : Image.sprite.rect.size;
			}
		}

		protected override void Bind()
		{
			Context.Position.OnChange += PositionOnChange;
			// Marks the position dirty straight away, so the first LateUpdate after binding places
			// the view.
			PositionOnChange();
		}

		protected override void Unbind()
		{
			Context.Position.OnChange -= PositionOnChange;
		}

		protected override void ApplyOffset(MapPosStruct pos)
		{
			SetOffset(pos, GlobalMapUtils.DefaultSectorSize, GlobalMapUtils.DefaultSectorSize);
		}

		protected override void ImageClickHandlerOnClickEvent()
		{
			base.ImageClickHandlerOnClickEvent();
			if (Context == null)
			{
				return;
			}

			MoveCallback();

			if (Controller != null && Holder != null)
			{
				// Scrolls using the context's map position together with the holder's local
				// position.
				Controller.MoveScrollViewToPos(Context.Position.Value, Holder.transform.localPosition);
			}
		}

		protected void LateUpdate()
		{
			if (!_positionDirty || Context == null)
			{
				return;
			}
			UpdatePosition(Context.Position.Value);
			_positionDirty = false;
		}

		private void PositionOnChange()
		{
			_positionDirty = true;
		}

		private void MoveCallback()
		{
			if(Context != null)
				Context.OpenMenu();
		}
	}
}
