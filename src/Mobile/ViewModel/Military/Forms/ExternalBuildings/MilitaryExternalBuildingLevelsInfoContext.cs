/*
 * Builds a form that lists every level of one external building type, one item per level info, and
 * exposes the type's name as the title along with a bonus type id. Refresh rebuilds the list
 * whenever the user's external buildings change, but only after the state passes a validity check.
 */
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using System.Linq;

namespace Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings
{
	public class MilitaryExternalBuildingLevelsInfoContext : FormContext<MilitaryExternalBuildingLevelsInfoContext.State>
	{
		#region Nested types

		public class State
		{
			public Core.Model.Gameplay.ExternalSlots.ExternalBuildings.ExternalBuildingType Type;

			public int Level;
		}

		#endregion

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public readonly IntProperty BonusTypeId = new IntProperty();

		public readonly ContextList<ExternalBuildingLevelInfoItemContext> LevelInfos = new ContextList<ExternalBuildingLevelInfoItemContext>();
		
		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.ExternalBuildings.OnChanged);
		}

		/// <summary>
		/// Refresh is driven by the external-buildings change event enabled in Subscribe, so the
		/// list is rebuilt from the current state on every change.
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
			// Level may be anywhere from 0 to the number of level infos inclusive; a null state or
			// type, or a level outside that range, logs an error and leaves the form as it was.
			if (!IsStateValid())
			{
				return;
			}

			TitleText.Set(CurrentState.Type.Name);

			LevelInfos.Set(user, GetLevelInfoStatesList());

			// The bonus type comes from the first item, so a type with no level infos leaves the
			// list empty and First throws.
			BonusTypeId.Set(LevelInfos.List.First().Bonus.BonusType);
		}

		private IEnumerable<ExternalBuildingLevelInfoItemContext.State> GetLevelInfoStatesList()
		{
			// Each yielded state carries the level index i plus the same type and current level.
			for (var i = 0; i < CurrentState.Type.LevelInfos.Count; i++)
			{
				yield return new ExternalBuildingLevelInfoItemContext.State
				{
					BuildingType = CurrentState.Type,
					Index = i,
					CurrentLevel = CurrentState.Level
				};
			}
		}

		private bool IsStateValid()
		{
			if (CurrentState == null || CurrentState.Type == null || CurrentState.Level < 0 || CurrentState.Level > CurrentState.Type.LevelInfos.Count)
			{
				Log.Error("State is wrong!");
				return false;
			}

			return true;
		}
	}
}
