/*
 * One avatar tile: Set copies the parameters into bindable properties and stores the callback, and
 * OnClick reports the tile's sprite index back through it. In this document that callback is
 * SelectAvatarContext.AvatarChanged, which updates ItemSelected on every tile.
 */
using System;

using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.SelectAvatar
{
	public class SelectAvatarItemContext : SimpleContext, ISettableContext<SelectAvatarItemContext.Params>
	{
		public class Params
		{
			public int CharacterId;
			public int AvatarIndex;
			public Action<int> Callback;
			/// <summary>
			/// Tiles start unselected until the owner sets ItemSelected.
			/// </summary>
			public bool IsSelected = false;
		}

		#region Properties
		public readonly BoolProperty ItemSelected = new BoolProperty();
		public readonly IntProperty SpriteIndex = new IntProperty();
		public readonly IntProperty CharacterId = new IntProperty();

		#endregion

		#region Fields
		protected Action<int> OnClickAction;
		#endregion

		public void Set(Params data)
		{
			CharacterId.Set(data.CharacterId);
			SpriteIndex.Set(data.AvatarIndex);
			ItemSelected.Set(data.IsSelected);
			OnClickAction = data.Callback;
		}

		#region UI_Callbacks
		public void OnClick()
		{
			// Without a callback, a click does nothing.
			if(OnClickAction != null)
				OnClickAction(SpriteIndex);
		}
		#endregion
	}
}
