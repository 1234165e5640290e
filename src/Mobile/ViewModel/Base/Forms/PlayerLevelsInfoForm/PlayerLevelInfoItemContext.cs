/*
 * Shows one player level by taking the level number from its first feature and passing the whole
 * feature list on to one detail item per feature.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.PlayerLevelsInfoForm
{
	public class PlayerLevelInfoItemContext : SimpleContext, ISettableContext2<List<OpenedFeature>>
	{
		public readonly ContextList<PlayerLevelInfoDetailsItemContext> Items = new ContextList<PlayerLevelInfoDetailsItemContext>();
		public readonly IntProperty Level = new IntProperty();

		public void Set(UserReadGuard user, List<OpenedFeature> value)
		{
			// A null or empty list leaves the level and items as they were.
			if (value == null || value.Count == 0)
			{
				return;
			}
			Level.Set(value[0].ByUserLevel);
			Items.Set(user, value);			
		}
	}
}
