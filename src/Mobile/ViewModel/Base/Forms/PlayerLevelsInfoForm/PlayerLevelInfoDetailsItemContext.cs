/*
 * Fills one feature entry of a player level: its name and description, whether the user's level
 * already unlocks it, and a type code for the view that tells functional features, buildings and
 * technologies apart.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.PlayerLevelsInfoForm
{
	public class PlayerLevelInfoDetailsItemContext : SimpleContext, ISettableContext2<OpenedFeature>
	{
		public readonly IntProperty FeatureType = new IntProperty(0);
		public readonly BoolProperty IsEarned = new BoolProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly BoolProperty ShowInOpenedFeaturePopup = new BoolProperty();
		public readonly IntProperty SceneObjectTypId = new IntProperty();
		public readonly IntProperty KindId = new IntProperty();

		public void Set(UserReadGuard user, OpenedFeature value)
		{
			string name, description;
			// The name and description are set only when the lookup succeeds; otherwise the
			// earlier values stay.
			if (OpenedFeature.GetNameAndDescription(value, out name, out description))
			{
				Name.Set(name);
				Description.Set(description);
			}
			ShowInOpenedFeaturePopup.Set(value.ShowInOpenedFeaturePopup);
			// The feature counts as earned once the user reaches its level; ByUserLevel 5 with
			// user level 5 is earned.
			IsEarned.Set(value.ByUserLevel <= user.Experience.Level);
			// Values follow OpenedFeatureType order: 0 Functional, 1 Building, 2 Technology.
			// Kinds other than scene objects stay 0.
			int type = 0; // Functional
			if (value.Kind == OpenedFeatureKindId.SceneObject)
			{
				// A scene object becomes 2 if its object type is a technology and 1 otherwise.
				type = !StaticData.GetObjectType(value.TypeId).IsTechnology ? 1 : 2;
			}
			FeatureType.Set(type);
			SceneObjectTypId.Set(value.TypeId);
			KindId.Set((int) value.Kind);			
		}

		public enum OpenedFeatureType
		{
			Functional,
			Building,
			Technology
		}
	}
}
