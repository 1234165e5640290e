namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Alliances.Help.Data;
	using Core.Model.Gameplay.Locations.Notes;
	using Core.ViewModel.Common.Contextes.Core;
	using Forms.Embassy;
	using Forms.Embassy.Emblem;

	/// <summary>
	/// Menu of an alliance city on the global map: the city as the embassy shows it, with the
	/// emblem of the alliance that holds it. Other alliances' cities are attacked and spied on
	/// through the city's own checks; the user's alliance opens its city.
	/// </summary>
	public class GlobalMapAllianceCityMenuContext : RequestsGlobalMapMenuContext<LocationNote>
	{
		public readonly AllianceCityShortInfoContext	City			= new AllianceCityShortInfoContext();
		public readonly AllianceEmblemContext			AllianceEmblem	= new AllianceEmblemContext();
		public readonly StringProperty					OwnerName		= new StringProperty();
		public readonly StringProperty					AvatarAbr		= new StringProperty();

		protected override AllianceHelpRequestTypeId	RequestTypeId
		{
			get { return AllianceHelpRequestTypeId.AttackAllianceCity; }
		}

		//--------------------------------------------------------------------------
		protected override void	Set()
		{
			base.Set();
			if (Note.CityInfo != null && Note.CityInfo.AllianceId != null)
				City.Set(Note.Id, Note.CityInfo.AllianceId.Value);
		}

		protected override void	Subscribe(UserReadGuard user)
		{
			Subscriber.Enable<long>(AppModel.LocationNotes.NoteChanged, id => id == Note.Id);
			Subscriber.Enable(user.Alliance.Help.OnChanged);
		}

		protected override void	Refresh(UserReadGuard user)
		{
			base.Refresh(user);

			// The emblem is the occupant's, which may differ from the alliance the city belongs to.
			AllianceEmblem.Clear();
			OwnerName.Set(string.Empty);
			AvatarAbr.Set(string.Empty);
			if (Note.OccupantAllianceId == null)
				return;

			var alliance = AppModel.AllianceNotes[Note.OccupantAllianceId.Value];
			if (alliance == null)
				return;

			AllianceEmblem.Set(new AllianceEmblemData().Set(alliance.Logo, alliance.Id), alliance.Name);
			OwnerName.Set(alliance.Name);
			AvatarAbr.Set(alliance.ShortName);
		}

		//--------------------------------------------------------------------------
		public void	OnAttack()
		{
			if (IsPreparationSucces())
				City.OnAttackClick();
		}

		public void	OnIntelligence()
		{
			if (IsPreparationSucces())
				City.OnIntelligence();
		}

		public void	OnFlags()
		{
			if (IsPreparationSucces())
				City.OnFlagClick();
		}

		/// <summary>
		/// Opens the city form; only the user's own alliance city has one.
		/// </summary>
		public void	OnOpenCity()
		{
			if (IsPreparationSucces())
				City.OnClick();
		}
	}
}
