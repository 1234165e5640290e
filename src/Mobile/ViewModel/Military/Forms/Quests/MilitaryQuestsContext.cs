/*
 * Builds the view model for the military quests screen, which has seven quest groups. Each group
 * has a list of quest items and an open or closed flag. When the base class asks for the quest
 * list, every list is refilled from the user through its own filter. Then one group is opened by
 * default. The view toggles a group by sending an index to OnOpenGroup, and the recommended quest
 * is wrapped in a new military quest item.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Quests;

namespace Assets.Mobile.ViewModel.Military.Forms.Quests
{
	public class MilitaryQuestsContext : QuestsContext
	{
		/// <summary>
		/// The order of the declarations matters because OnOpenGroup casts the index it receives to
		/// this enum, so 0 is Completed and 6 is Varia. Reordering the entries changes which group
		/// each view index toggles.
		/// </summary>
		private enum Groups
		{
			Completed,
			Temporary,
			Military,
			Construction,
			Scientific,
			Achievements,
			Varia
		}

		public readonly ContextList<MilitaryQuestItemContext> Completed = new ContextList<MilitaryQuestItemContext>();
		public readonly ContextList<MilitaryQuestItemContext> Temporary = new ContextList<MilitaryQuestItemContext>();
		public readonly ContextList<MilitaryQuestItemContext> Military = new ContextList<MilitaryQuestItemContext>();
		public readonly ContextList<MilitaryQuestItemContext> Construction = new ContextList<MilitaryQuestItemContext>();
		public readonly ContextList<MilitaryQuestItemContext> Scientific = new ContextList<MilitaryQuestItemContext>();
		public readonly ContextList<MilitaryQuestItemContext> Achievements = new ContextList<MilitaryQuestItemContext>();
		public readonly ContextList<MilitaryQuestItemContext> Varia = new ContextList<MilitaryQuestItemContext>();

		public readonly BoolProperty CompletedOpened = new BoolProperty();
		public readonly BoolProperty TemporaryOpened = new BoolProperty();
		public readonly BoolProperty MilitaryOpened = new BoolProperty();
		public readonly BoolProperty ConstructionOpened = new BoolProperty();
		public readonly BoolProperty ScientificOpened = new BoolProperty();
		public readonly BoolProperty AchievementsOpened = new BoolProperty();
		public readonly BoolProperty VariaOpened = new BoolProperty();

		protected override void SetQuestsList(UserReadGuard user)
		{
			// Each Set call replaces the contents of its list using the guarded user. Only the
			// completed list gets an extra argument.
			this.Completed.Set(user, QuestsFilterHelper.GetCompletedQuests(user, this.CloseQuestsContext, this.RecommendedQuestId, 3));
			this.Temporary.Set(user, QuestsFilterHelper.GetTemporaryQuests(user, this.CloseQuestsContext, this.RecommendedQuestId));
			this.Military.Set(user, QuestsFilterHelper.GetMilitaryQuests(user, this.CloseQuestsContext, this.RecommendedQuestId));
			this.Construction.Set(user, QuestsFilterHelper.GetConstructionQuests(user, this.CloseQuestsContext, this.RecommendedQuestId));
			this.Scientific.Set(user, QuestsFilterHelper.GetScientificQuests(user, this.CloseQuestsContext, this.RecommendedQuestId));
			this.Achievements.Set(user, QuestsFilterHelper.GetAchievmentQuests(user, this.CloseQuestsContext, this.RecommendedQuestId));
			this.Varia.Set(user, QuestsFilterHelper.GetVariaQuests(user, this.CloseQuestsContext, this.RecommendedQuestId));

			// Opens only the first non-empty group in this order and never picks Completed. For
			// example, if Temporary is empty and Military has two quests, only MilitaryOpened is
			// set. Flags are only set to true here and never cleared, so groups that were already
			// open stay open.
			if (this.Temporary.Count != 0)
			{
				this.TemporaryOpened.Set(true);
			}
			else if (this.Military.Count != 0)
			{
				this.MilitaryOpened.Set(true);
			}
			else if (this.Construction.Count != 0)
			{
				this.ConstructionOpened.Set(true);
			}
			else if (this.Scientific.Count != 0)
			{
				this.ScientificOpened.Set(true);
			}
			else if (this.Achievements.Count != 0)
			{
				this.AchievementsOpened.Set(true);
			}
			else if (this.Varia.Count != 0)
			{
				this.VariaOpened.Set(true);
			}
		}

		protected override void SetRecommendedQuest(UserReadGuard user, QuestItemContext.Params data)
		{
			// A new item is built on every call instead of reusing the previous recommended item.
			var questItem = new MilitaryQuestItemContext();
			questItem.Set(user, data);
			this.RecommendedQuest.SetValue(questItem);
		}

		public void OnOpenGroup(int groupIndex)
		{
			// An index outside 0 to 6 matches no case and changes nothing.
			switch ((Groups)groupIndex)
			{
				case Groups.Completed:
					this.CompletedOpened.Set(!this.CompletedOpened);
					break;
				case Groups.Temporary:
					this.TemporaryOpened.Set(!this.TemporaryOpened);
					break;
				case Groups.Military:
					this.MilitaryOpened.Set(!this.MilitaryOpened);
					break;
				case Groups.Construction:
					this.ConstructionOpened.Set(!this.ConstructionOpened);
					break;
				case Groups.Scientific:
					this.ScientificOpened.Set(!this.ScientificOpened);
					break;
				case Groups.Achievements:
					this.AchievementsOpened.Set(!this.AchievementsOpened);
					break;
				case Groups.Varia:
					this.VariaOpened.Set(!this.VariaOpened);
					break;
			}
		}
	}
}
