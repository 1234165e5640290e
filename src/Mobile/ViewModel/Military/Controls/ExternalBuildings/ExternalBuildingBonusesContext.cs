/*
 * Shows the current and next level bonuses for an external building type at a given level, and
 * stores the type and level for the more-info form. A level is a count of completed levels: level
 * L reads LevelInfos[L-1] as the current bonus and LevelInfos[L] as the next one. Level 0 has no
 * current bonus, and a level equal to the info count has no next bonus. The control type and
 * resource come from the next bonus when there is one, otherwise from the current one, and stay -1
 * when neither exists.
 */
namespace Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings
{
	using Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes;
	using Core.ViewModel.Common.Contextes.Core;
	using Forms.ExternalBuildings;

	public class ExternalBuildingBonusesContext : SimpleContext
	{
		public readonly ExternalBuildingLevelBonusContext	CurrentBonus		= new ExternalBuildingLevelBonusContext();
		public readonly ExternalBuildingLevelBonusContext	NextBonus			= new ExternalBuildingLevelBonusContext();
		public readonly BoolProperty						IsMaxLevel			= new BoolProperty();
		public readonly BoolProperty						IsFirstLevel		= new BoolProperty();
		public readonly IntProperty							ControlType			= new IntProperty();
		public readonly IntProperty							ResourceTypeId		= new IntProperty();
		public readonly BoolProperty						IsAvailable			= new BoolProperty();

		private ExternalBuildingType						_buildingType;
		private int											_level;

		//---------------------------------------------------------------------------
		public void	Set(ExternalBuildingType type, int level, bool isBonusAvailable)
		{
			_buildingType = type;
			_level = level;
			IsAvailable.Set(isBonusAvailable);

			var controlType		= -1;
			var controlResource	= -1;
			var infos			= _buildingType.LevelInfos;

			// With three level infos, level 3 is the maximum: only the current bonus is set, from
			// LevelInfos[2], and it drives the control type.
			IsMaxLevel.Set(_level == infos.Count);
			IsFirstLevel.Set(_level == 0);

			if (!IsFirstLevel)
			{
				var currInfo = _buildingType.LevelInfos[_level - 1];
				CurrentBonus.Set(currInfo);
				controlType		= CurrentBonus.BonusType;
				controlResource	= CurrentBonus.ResourceTypeId;
			}
			if (!IsMaxLevel)
			{
				var nextInfo = _buildingType.LevelInfos[_level];
				NextBonus.Set(nextInfo);
				// The next bonus overwrites the values taken from the current one, so every level
				// below the maximum uses the next bonus type and resource.
				controlType		= NextBonus.BonusType;
				controlResource	= NextBonus.ResourceTypeId;

				if (IsFirstLevel)
					NextBonus.TroopsBonus.Clear();
			}

			ResourceTypeId.Set(controlResource);
			ControlType.Set(controlType);
		}

		protected void	OnMoreInformationClick()
		{
			AppViewModel.Forms.Open(FormType.ExternalBuildingLevelsInfoForm, new MilitaryExternalBuildingLevelsInfoContext.State
			{
				Type	= _buildingType,
				Level	= _level
			});
		}
	}
}
