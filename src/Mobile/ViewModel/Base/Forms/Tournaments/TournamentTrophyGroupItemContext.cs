/*
 * Turns a tournament reward's optional items into a list of trophy item contexts and tracks which
 * bonus the user has picked. Set checks the quest state, builds one parameter object per reward
 * item, fills the list, and subscribes to each item's select and highlight events. When a quest is
 * completed, items whose reward the collected points do not reach are dropped.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public class TournamentTrophyGroupItemContext<T> : SimpleContext, ISettableContext2<TournamentTrophyGroupItemParams>
		where T : TournamentTrophyItemContextBase, new()
	{
		public int? BonusId { get; private set; }

		public readonly ContextList<T> SelectableTrophyGroups = new ContextList<T>();

		public void Set(UserReadGuard user, TournamentTrophyGroupItemParams data)
		{
			// The state must have a first completion with tournament data and a matching quest,
			// otherwise nothing is built.
			if (data == null || !IsQuestAwailable(data.TournamentState) || user.Quests[data.TournamentState.QuestId] == null)
			{
				return;
			}

			SetTrophyGroups(user, GetTrophiesGroupsList(data));

			foreach (var trophyGroupItem in SelectableTrophyGroups)
			{
				trophyGroupItem.AddOnSelectBonusHandler(OnSelectBonusGroup);
				trophyGroupItem.AddOnHighlightHandler(OnHighlightBonusGroup);
			}

			// A single group is selected from the start, so its bonus id is taken at once; with
			// several, it stays null until an item reports a selection.
			BonusId = SelectableTrophyGroups.Count == 1 ? (int?)SelectableTrophyGroups.List[0].BonusId : null;
		}

		private static bool IsQuestAwailable(QuestState state)
		{
			return (state != null) && (state.Completions != null) && (state.Completions[0].Tournament != null);
		}

		private static IEnumerable<TournamentTrophyItemContextBase.Params> GetTrophiesGroupsList(TournamentTrophyGroupItemParams data)
		{
			if (data == null)
			{
				return null;
			}
			var isEarned = data.TournamentState.StateId == QuestStateId.Completed;
			var trophyGroupList = new List<TournamentTrophyItemContextBase.Params>();
			// count covers all optional items, including ones skipped below, so the flags still
			// reflect the full reward size.
			for(int i = 0, count = data.Reward.OptionalItems.Count; i < count; i++)
			{
				var item = data.Reward.OptionalItems[i];
				var isOptional = count != 1;
				if (isEarned && !TournamentRewardHelper.CheckRewardExistance(item, data.CollectedPoints))
				{
					continue;
				}
				var trophyParam = new TournamentTrophyItemContextBase.Params
				{
					TournamentRewardItem = item,
					CollectedPoints = data.CollectedPoints,
					IsOptionalTrophy = isOptional,
					IsEarnedTrophy = isEarned,
					BonusScaleCoef = data.BonusScaleCoef,
					IsSelected = count == 1,
					IsFirstInOptionalGroup = count > 1 && i < count - 1
				};
				trophyGroupList.Add(trophyParam);
			}
			return trophyGroupList;
		}

		protected virtual void SetTrophyGroups(UserReadGuard user, IEnumerable<TournamentTrophyItemContextBase.Params> throphyGoupParams)
		{
			SelectableTrophyGroups.Set(user, throphyGoupParams);
		}

		void OnSelectBonusGroup(int id)
		{
			// Records the bonus id an item reports as chosen.
			BonusId = id;
		}
		
		private void OnHighlightBonusGroup()
		{
			if (SelectableTrophyGroups == null)
			{
				return;
			}
			
			// A highlight from any item clears the selection on every item in the list.
			foreach (var item in SelectableTrophyGroups)
			{
				item.UnSelect();
			}
		}
	}
}
