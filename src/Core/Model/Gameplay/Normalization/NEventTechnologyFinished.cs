/*
 * Finishes a technology research. The shared construction finish in NEventConstruction runs first,
 * then experience and stats are awarded and the user is notified. Global and quest hooks fire,
 * acceleration and researchers are recomputed, and buying state is refreshed.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Normalization
{
	public class NEventTechnologyFinished : NEventConstruction
	{
		readonly SceneObject _technology;

		public NEventTechnologyFinished(SceneObject technology, System.DateTime finishTime)
			: base(technology, finishTime)
		{
			_technology = technology;
		}

		protected override void PostProcess(UserEditGuard user, System.DateTime fromTime)
		{
			base.PostProcess(user, fromTime);

			user.Experience.AddPointsForObject(_technology);
			user.Stats.ObjectFinished(_technology);

			// InstantFinish acts once: it is reset here and suppresses the completion notification
			// for this finish only.
			if (_technology.ConstructionInfo.InstantFinish)
                _technology.ConstructionInfo.InstantFinish = false;
            else
				user.Notifications.TechnologyResearchCompleted(_technology, Time);

			user.GlobalEvents.TechnologyFinished(_technology);
			QuestCompletionByTechnology.TryComplete(user, _technology.TypeId, _technology.Level);

			user.ConstructionData.UpdateAcceleration(user, fromTime);
			user.Researchers.Update();

			user.Technologies.OnChanged.Enqueue(_technology);
			user.Buying.Update(true, true);
		}
	}
}
