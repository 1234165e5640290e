/*
 * A regular trophy item with a square-format flag taken from its parameters. Null parameters are
 * ignored.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
	public class TrophyItemBigContext : TrophyItemRegularContext
	{
		public readonly BoolProperty IsSquare = new BoolProperty();

		public override void Set(UserReadGuard user, Parameters value)
		{
            // Returning before base.Set keeps all previously set values, including IsSquare.
            if (value == null)
			{
				return;
			}

			base.Set(user, value);

			IsSquare.Set(value.IsSquareFormat);
		}
	}
}
