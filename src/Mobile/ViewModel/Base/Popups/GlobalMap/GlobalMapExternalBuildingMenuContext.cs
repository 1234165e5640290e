namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using System.Linq;
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.ExternalSlots;
	using Core.Model.Gameplay.Static;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes.Core;
	using Controls;
	using Helpers;

	/// <summary>
	/// Menu of another player's building outside the sector: what it is, whose it is, and whether
	/// the user may attack at the owner's level. The owner's profile opens from here.
	/// </summary>
	public class GlobalMapExternalBuildingMenuContext : GlobalMapMenuContext<ExternalSlotNote>
	{
		public readonly UserNoteContext		Owner			= new UserNoteContext();
		public readonly StringProperty		Name			= new StringProperty();
		public readonly IntProperty			Level			= new IntProperty();
		public readonly IntProperty			TypeId			= new IntProperty();
		public readonly BoolProperty		IsBroken		= new BoolProperty();
		public readonly BoolProperty		CanBeAttacked	= new BoolProperty();

		//--------------------------------------------------------------------------
		protected override void	Subscribe(UserReadGuard user)
		{
			Subscriber.Enable<long>(AppModel.UserNotes.NoteChanged, id => id == Note.UserId);
		}

		protected override void	Refresh(UserReadGuard user)
		{
			Owner.Set(Note.UserId);

			var info = Note.BuildingInfo;
			if (info != null)
			{
				var type = StaticData.Current.ExternalSlotsData.BuildingTypes.FirstOrDefault(t => t.TypeId == info.BuildingTypeId);
				Name.Set(type == null ? string.Empty : (string) type.Name);
				TypeId.Set((int) info.BuildingTypeId);
				Level.Set(info.Level);
				IsBroken.Set(info.IsBroken);
			}

			// The flavour's helper gives the lowest owner level the user's level may attack.
			var helper = AppViewModel<IExternalBuildingHelper>.Impl;
			var ownerNote = AppModel.UserNotes[Note.UserId];
			CanBeAttacked.Set(helper != null && ownerNote != null
				&& ownerNote.Level >= helper.GetMinAtackableUserLevel(user.Experience.Level));
		}

		//--------------------------------------------------------------------------
		public void	OnOwnerInfo()
		{
			if (IsPreparationSucces())
				Owner.OnAvatarClick();
		}
	}
}
