/*
 * Fills the sale panel for a scene object's next level: construction time, required user level,
 * price with missing resources and, when the app model is active, experience points read from the
 * user's experience for this object. All values come from the saleable level info of the object's
 * type.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.TechInfo
{
	public class TechnologySaleInfoContext : SimpleContext
	{
		public readonly ResourcesContext Price = new ResourcesContext();

		public readonly StringProperty ConstructionSeconds = new StringProperty();

		public readonly Property<int?> RequiredUserLevel = new Property<int?>();

		public readonly Property<int> Experience = new Property<int>();

		public void Set(SceneObject sceneObject)
		{
			SaleableTypeInfo saleableInfo = sceneObject.Type.SaleableInfo;
			int nextLevel = sceneObject.NextLevel;
			// The upper bound is inclusive, so with 3 level infos next levels 0 to 3 pass. Out of
			// range, every property keeps its previous value.
			if (nextLevel >= 0 && nextLevel <= saleableInfo.LevelInfos.Length)
			{
				SaleableLevelInfo levelInfo = saleableInfo.GetLevelInfo<SaleableLevelInfo>(nextLevel);
				// TimeSpan.ToString uses the constant format, e.g. 3725 seconds becomes
				// "01:02:05".
				ConstructionSeconds.Set(TimeSpan.FromSeconds(levelInfo.ConstructionSeconds).ToString());
				RequiredUserLevel.Set(levelInfo.RequiredUserLevel);
				Price.Set(levelInfo.Price, string.Empty, sceneObject.Buyable.MissingResources);
				// Experience needs a read lock on the user, taken only while the app model is
				// active and released by the using block; otherwise Experience keeps its old
				// value.
				if (AppModel.IsActive)
				{
					using (UserReadGuard userReadGuard = AppModel.ReadUser())
					{
						Experience.Set(userReadGuard.Experience.GetPoints(sceneObject, true));
					}
				}
			}
		}

		/// <summary>
		/// Does nothing in this class; it is virtual so derived contexts can override it.
		/// </summary>
		public virtual void SetInstantPrice(UserReadGuard user, Resources instantPrice, Resources missingResources, AdditionalResources additionalResources)
		{
		}
	}
}
