namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Locations.Notes;
	using Forms.CommandCenter.Locations;
	using Helpers;

	/// <summary>
	/// Menu of a dynamic mine on the global map: troops go there to gather its resources and are
	/// called back with what they hold.
	/// </summary>
	public class GlobalMapDynamicLocationMenuContext : GlobalMapMenuContext<LocationNote>
	{
		public readonly DynamicMineContext	Location	= new DynamicMineContext();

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

		public void	OnIntelligence()
		{
			if (IsPreparationSucces())
				Location.OnReconCallback();
		}

		/// <summary>
		/// Calls the user's troops back from the mine with what they gathered.
		/// </summary>
		public void	OnCollect()
		{
			if (IsPreparationSucces())
				LocationsHelper.CollectResourcesFromDynamicMine(Note.Id);
		}

		public void	OnShowTroops()
		{
			if (IsPreparationSucces())
				Location.OnOpenCallback();
		}
	}
}
