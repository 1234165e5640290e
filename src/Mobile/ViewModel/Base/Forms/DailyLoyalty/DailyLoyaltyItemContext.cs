/*
 * Shows one day of the daily loyalty program (its number text, prize items and two state indices)
 * and lets the user claim that day's prize. Set stores the day and fills every property, then
 * UpdateLoyaltyDayState derives both states through DailyLoyaltyHelper. Click sends a prize
 * command for that day and, on success, recomputes only the states.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.LoyalityProgram.Commands;
using Assets.Core.Model.Gameplay.LoyalityProgram.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.DailyLoyalty
{
	public class DailyLoyaltyItemContext : SimpleContext, ISettableContext2<LoyalityProgramDay>
	{
		bool _isCommandInProgress;
		LoyalityProgramDay _day;

		public readonly IntProperty DayStateId = new IntProperty();
		public readonly IntProperty DayPrizeStateId = new IntProperty();
		public readonly StringProperty DayNumber = new StringProperty();
		public readonly ContextList<TrophyItemRegularContext> Rewards = new ContextList<TrophyItemRegularContext>();
		public readonly IntProperty RewardsCount = new IntProperty();
		public readonly IntProperty Day = new IntProperty();

		public DailyLoyaltyItemContext()
		{
		}

		public void Set(UserReadGuard user, LoyalityProgramDay day)
		{
			if (day == null)
				return;

			_day = day;

			Day.Set(_day.Day);

			// DayStateId here still holds the value left by the previous Set or Click (0 on a
			// fresh context), because UpdateLoyaltyDayState runs only after this line.
			var numberFormat = Localizer.Instance.Localize(DayStateId.Value != 0 ? "forms-dailyLoyalty-disabledNumber" : "forms-dailyLoyalty-activeNumber");
			DayNumber.Set(string.Format(Localizer.Instance.Localize("forms-dailyLoyalty-day"), string.Format(numberFormat, day.Day)));

			var result = TrophiesHelper.GetTrophyItemContexts(user, day.Prize, new TrophiesHelper.MakerParams()).ToList();
			Rewards.Set(user, result);
			RewardsCount.Set(result.Count);

			UpdateLoyaltyDayState(user);
		}

		void UpdateLoyaltyDayState(UserReadGuard user)
		{
			if (_day == null)
				return;

			var stateBool = DailyLoyaltyHelper.GetLoyaltyState(user, _day);

			var prizeStateBool = DailyLoyaltyHelper.GetLoyaltyPrizeState(user, _day, stateBool);

			DayStateId.Set(stateBool ? 0 : 1);
			// Null prize state gives 0, false gives 1 and true gives 2; DayStateId is 0 when the
			// day state is true, otherwise 1.
			DayPrizeStateId.Set(prizeStateBool == null ? 0 : (prizeStateBool.Value ? 2 : 1));
		}

		public void Click()
		{
			// The in-progress flag stops repeated clicks from sending a second prize command until
			// IfFinished clears it.
			if (_day == null || _isCommandInProgress)
				return;

			var days = new List<int> { _day.Day };
			var cmd = new GiveLoyaltyProgramPrizeCmd(days);
			cmd.IfStarting(_ => 
					{
						_isCommandInProgress = true;
					})
				.IfOk(_ =>
					{
						using (var user = AppModel.ReadUserOrUseCurrent())
							// Update only UI state, because if formula is changed, LoyalityProgramPrizeNotify can be not sended from server 
							UpdateLoyaltyDayState(user);
					})
				.IfFinished(_ =>
					{
						_isCommandInProgress = false;
					})		
                .Execute();
		}
	}
}
