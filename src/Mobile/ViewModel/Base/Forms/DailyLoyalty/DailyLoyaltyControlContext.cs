using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.LoyalityProgram.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.DailyLoyalty
{
	/// <summary>
	/// Daily login calendar. It shows every day from the static loyalty program data.
	/// </summary>
	public class DailyLoyaltyControlContext : RefreshableContext
	{
		public readonly ContextList<DailyLoyaltyItemContext> Days = new ContextList<DailyLoyaltyItemContext>();
		public readonly IntProperty CurrentDayIndex = new IntProperty();

		public DailyLoyaltyControlContext()
		{
		}

		protected override void Initialize(UserReadGuard user)
		{
			// CurrentDay counts from 1 and the index counts from 0, so day 3 gives index 2.
			CurrentDayIndex.Set(user.LoyalityProgram.CurrentDay - 1);
		}

		protected override void OnDisabled()
		{
			// ScrollView directly including to the layout with many unnecessary redraw for each element in ScrollView.
			// This solvation prevent any redraw and improve performance
			CurrentDayIndex.Set(-1);
		}

		protected override void Refresh(UserReadGuard user)
 		{
			// With no loyalty program the day list keeps its previous contents.
			if (user.LoyalityProgram == null)
				return;

			Days.Set(user, StaticData.Current.LoyaltyProgramData.LoyalityProgramDays);
		}
	}
}
