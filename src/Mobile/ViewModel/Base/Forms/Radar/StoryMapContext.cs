/*
 * Builds the two rows of the story map: one level-up mission per raid-chain level, and the side
 * missions of the user's current story, each placed at the step's start level. The lists are
 * refilled on Initialize, which then raises Initialized for listeners. Enable and disable requests
 * are passed on to every item in both lists. GetLastLevelUpUnlockedItem reads the item states to
 * locate the furthest level not marked Unavailable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;

namespace Assets.Mobile.ViewModel.Base.Forms.Radar
{
	public class StoryMapContext : RefreshableContext
	{
		#region Fields

		/// <summary>
		/// Raised after each Initialize has refilled both lists.
		/// </summary>
		public event Action Initialized;

		private readonly List<StoryMapItemContext> _levelUpMissions = new List<StoryMapItemContext>();
		private readonly List<StoryMapItemContext> _sideMissions = new List<StoryMapItemContext>();

		#endregion Fields

		#region Properties

		/// <summary>
		/// A read-only wrapper over the live list, so it reflects later refills.
		/// </summary>
		public ReadOnlyCollection<StoryMapItemContext> LevelUpMissions
		{
			get { return _levelUpMissions == null ? null : _levelUpMissions.AsReadOnly(); }
		}

		public ReadOnlyCollection<StoryMapItemContext> SideMissions
		{
			get { return _sideMissions == null ? null : _sideMissions.AsReadOnly(); }
		}

		#endregion Properties

		#region Methods

		protected override void Initialize(UserReadGuard user)
		{
			FillMissions(user);

			if (Initialized != null)
				Initialized();
		}

		protected override void EnableChildren()
		{
			foreach (var context in _levelUpMissions)
				context.Enable();

			foreach (var context in _sideMissions)
				context.Enable();
		}

		protected override void DisableChildren()
		{
			foreach (var context in _levelUpMissions)
				context.Disable();

			foreach (var context in _sideMissions)
				context.Disable();
		}

		/// <summary>
		/// Clears and rebuilds both lists, then enables the new items.
		/// </summary>
		protected void FillMissions(UserReadGuard user)
		{
			_levelUpMissions.Clear();
			_sideMissions.Clear();

			var maxMissionsInRaidChain = StaticData.Current.RaidLevelupLocationMaxLevel;

			int currentStoryId;
			int currentStepId;
			// The current step id is read but not used in this method; only the story id selects
			// which steps appear.
			SideMissionContext.GetCurrentStory(user, out currentStoryId, out currentStepId);

			var storyType = StaticData.Current.RaidLocationStoryTypes.FirstOrDefault(type => type.StoryId == currentStoryId);

			for (var i = 1; i <= maxMissionsInRaidChain; i++)
			{
				_levelUpMissions.Add(new StoryMapItemContext().Set(i));

				// With no matching story type, only the level-up row is built.
				if (storyType == null)
					continue;

				// Each step is added at the level equal to its StartLevel and numbered one past
				// the side missions already added. With three levels and steps starting at levels
				// 1, 1 and 3, the numbers are 1 and 2 at level 1 and 3 at level 3. Steps whose
				// StartLevel lies outside 1 to the maximum level are never added.
				_sideMissions.AddRange(storyType.Steps.Where(step => step.StartLevel == i).Select(step =>
					new StoryMapItemContext().Set(i, step.StoryId, step.StepId, _sideMissions.Count + 1, step.Name)));
			}

			EnableChildren();
		}

		/// <summary>
		/// Returns the zero-based index of the last item whose state is not Unavailable. With no such
		/// item it returns 0, the same result as when only the first item is unlocked.
		/// </summary>
		public int GetLastLevelUpUnlockedItem()
		{
			for (var i = _levelUpMissions.Count - 1; i >= 0; i--)
			{
				if (_levelUpMissions[i].State.Value != (int) StoryMapItemContext.MapItemState.Unavailable)
					return i;
			}

			return 0;
		}

		#endregion Methods
	}
}
