namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Locations.Notes;
	using Forms.CommandCenter.Locations;

	/// <summary>
	/// Menu of a mine on the global map. The mine is shown and acted on as in the command center's
	/// list: from the user's own location while the user holds it, otherwise from its note.
	/// </summary>
	public class GlobalMapLocationMenuContext : GlobalMapMenuContext<LocationNote>
	{
		public readonly LocationItemContext	Location	= new LocationItemContext();

		//--------------------------------------------------------------------------
		protected override void	Subscribe(UserReadGuard user)
		{
			Subscriber.Enable<long>(AppModel.LocationNotes.NoteChanged, id => id == Note.Id);
			Subscriber.Enable(user.Locations.LocationsChanged);
		}

		protected override void	Refresh(UserReadGuard user)
		{
			var location = user.Locations[Note.Id];
			if (location != null)
				Location.Set(user, location);
			else
				Location.Set(user, Note);
		}

		//--------------------------------------------------------------------------
		public void	OnAttack()
		{
			if (IsPreparationSucces())
				Location.OnAttackCallback();
		}

		public void	OnReinforcement()
		{
			if (IsPreparationSucces())
				Location.OnDefenceCallback();
		}

		public void	OnIntelligence()
		{
			if (IsPreparationSucces())
				Location.OnReconCallback();
		}

		/// <summary>
		/// Shows the user's troops at the mine.
		/// </summary>
		public void	OnShowTroops()
		{
			if (IsPreparationSucces())
				Location.OnOpenCallback();
		}
	}
}
