namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	using System;
	using Assets.Core.Model.Gameplay.Quests.Data;
	using Assets.Core.ViewModel;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.ViewModel.Common.Navigation;
	using Assets.Mobile.ViewModel.Base.Forms.Dragon;
	using Assets.Mobile.ViewModel.Base.Forms.Radar;
	using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
	using Assets.Mobile.ViewModel.Base.Helpers;
	using Assets.Mobile.ViewModel.Base.Managers;

	/// <summary>
	/// One row of the tournament requirements list. Set stores the stat type and callback and fills
	/// the display properties through TournamentHelper. OnClick then opens the screen where that
	/// stat is earned.
	/// </summary>
	public class TournamentRequirmentItemContext : SimpleContext, ISettableContext<TournamentRequirmentItemContext.Params>
	{
		public class Params
		{
			public TournamentStatsType StatisticsType;
			public int? CollectedPoints;
			public bool PointsVisibility;
			public Action Callback;
		}

		/// <summary>
		/// Building that must exist before either dragon screen opens.
		/// </summary>
		private const int DragonCenterBuildingId = 1000;

		private TournamentStatsType _requirmentType;

		/// <summary>
		/// Supplied by the caller; used only for the flags requirement.
		/// </summary>
		private Action _callback;

		public TournamentRequirmentItemContext()
		{
		}
		
		public readonly StringProperty CollectedPoints = new StringProperty();
		public readonly StringProperty ButtonText = new StringProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly IntProperty RequirmentTypeId = new IntProperty();
		public readonly BoolProperty PointsVisibility = new BoolProperty();

		public void Set(Params data)
		{
			this._requirmentType = data.StatisticsType;
			this._callback = data.Callback;
			this.Name.Set(TournamentHelper.GetRequirmentName(data.StatisticsType));
			// One less than the stat type's numeric value.
			this.RequirmentTypeId.Set((int)data.StatisticsType - 1);
			this.ButtonText.Set(TournamentHelper.GetRequirmentButtonText(data.StatisticsType));
			this.PointsVisibility.Set(data.PointsVisibility);

			// A missing point count is shown as 0.
			var collectedPoints = !data.CollectedPoints.HasValue ? 0 : data.CollectedPoints.Value;
			this.CollectedPoints.Set(collectedPoints);
		}

		public void OnClick()
		{
			// Stat types without a case do nothing on click.
			switch (this._requirmentType)
			{
				case TournamentStatsType.PvP:
				case TournamentStatsType.ResourcesRobbed:
					// Forms are closed first so the map is visible once it opens.
					AppViewModel.Forms.Close();
					AppViewModel<MainSceneManager>.Impl.OpenMap();
					break;
				case TournamentStatsType.PvE:
					AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
					break;
				case TournamentStatsType.TroopsTrained:
					AppViewModel.Forms.Open(FormType.UnitShopForm);
					break;
				case TournamentStatsType.TowerTroopsKilled:
					AppViewModel.Forms.Close();
					AppViewModel<MainSceneManager>.Impl.OpenMap();
					// Tower kills are made in the other map mode, so the mode is switched after
					// the map opens.
					AppViewModel<MainSceneManager>.Impl.Context.GlobalMap.InvertMapMode();
					break;
				case TournamentStatsType.TechnologiesFinished:
					AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State { TabToOpen = ScientificCenterContext.Tab.TechTree1 });
					break;
				case TournamentStatsType.BuildingsFinished:
					// Buildings are built outside the forms, so closing them is enough.
					AppViewModel.Forms.Close();
					break;
				case TournamentStatsType.DynamicMinePvP:
					AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.DynamicMines));
					break;
				case TournamentStatsType.DynamicMineResourcesCollected:
					AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.DynamicMines));
					break;
				case TournamentStatsType.DragonMonsterKilled:
					// ValidateBuildingExistance decides whether the dragon center exists; if it
					// does not, nothing opens here.
					if (FormsHelper.ValidateBuildingExistance(DragonCenterBuildingId))
					{
						AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.Battle));
					}
					break;
				case TournamentStatsType.DragonAbilityFinished:
					if (FormsHelper.ValidateBuildingExistance(DragonCenterBuildingId))
					{
						AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(DragonInfoContext.Tab.AbilitiesTree));
					}
					break;
				// Flags are collected on the tournament's own flags tab, which the caller opens.
				case TournamentStatsType.AllianceCityFlags:
					// With no callback, clicking the flags requirement does nothing.
					if (this._callback != null)
					{
						this._callback();
					}
					break;
			}
		}
	}
}
