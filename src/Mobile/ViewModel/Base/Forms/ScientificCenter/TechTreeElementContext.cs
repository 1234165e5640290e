/*
 * Drives one node of a technology tree. Set takes a TreeElement, resolves its scene object type
 * and marks the context dirty, so Refresh can later fetch the user's technology (or the object
 * being bought) and fill the level, drawing and availability properties. Subscribe listens only
 * for changes to this technology. While construction is in progress it also listens for normalized
 * ticks, and RefreshOnNormalized uses them to update the remaining time. SetLevelParams
 * resubscribes whenever the in-progress state flips, so the tick subscription always follows the
 * construction state.
 */
using System;

using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;

using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.ScientificCenter
{
	public class TechTreeElementContext : ThreeElementContext, ISettableContext<TreeElement>
	{
		public readonly IntProperty TechId = new IntProperty();
		public readonly BoolProperty IsBlackCrystalElement = new BoolProperty();
		public readonly BoolProperty IsWizardTarget = new BoolProperty();
		public readonly Property<Vector2> Coords = new Property<Vector2>();
		public readonly Property<Vector2> ShiftedCoords = new Property<Vector2>();

		private SceneObjectType _type;
		protected Core.Model.Gameplay.UserRef<Core.Model.Gameplay.Common.SceneObjects.SceneObject> SoRef;

		private int _drawingsCount;
		private int _drawingsCollected;
		private bool _showDrawingsCount;

		public SceneObjectType Type
		{
			get { return _type; }
			// Null and unchanged values are ignored. When Set passes null for a missing element,
			// the previous type, TechId and Name stay as they were.
			set
			{
				if (_type == value || value == null)
				{
					return;
				}
				_type = value;
				TechId.Set(_type.Id);
				Name.Set(_type.Name);
			}
		}

		protected override void Subscribe(UserReadGuard user)
		{
			if (Type != null)
				Subscriber.Enable(user.Technologies.OnChanged, skill => skill.TypeId == Type.Id);

			if (IsInProgress)
				Subscriber.EnableOnNormalized(user);
		}

		public void Set(TreeElement dataElement)
		{
			DataElement = dataElement;
			Type = DataElement == null ? null : StaticData.GetObjectType(DataElement.TypeId);
			// This is true only when the quest tech id is non-null and equals this element's
			// TypeId.
			IsWizardTarget.Set(DataElement != null && QuestsUtils.QuestTechTypeId == DataElement.TypeId && QuestsUtils.QuestTechTypeId != null);
			MarkAsDirty();
		}


		protected override void Refresh(UserReadGuard user)
		{
			if(DataElement == null)
				return;

			RefreshRoutes();

			// A TypeId of -1 counts as no data even when a type was resolved.
			IsDataExists.Set(Type != null && DataElement.TypeId != -1);
			if (IsDataExists)
			{
				// If the user does not own the technology, the object being bought is used
				// instead. If neither exists, SoRef keeps its earlier target and no values are
				// updated.
				var userSceneObject = user.Technologies[DataElement.TypeId] ?? user.Buying.GetBuyingObject(StaticData.GetObjectType(DataElement.TypeId));
				if (userSceneObject != null)
				{
					SoRef.Set(user, userSceneObject);
					SetValues(user);
				}
			}
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			var userSceneObject = SoRef.Get(user);
			if (userSceneObject != null)
			{
				if (userSceneObject.ConstructionInfo.LeftTime != null)
					SetTime(userSceneObject.ConstructionInfo.LeftTime.Value);
			}
		}

		public virtual void SetValues(UserReadGuard user)
		{
			var so = SoRef.Get(user);
			if(so == null)
				return;

			SetDrawingsParams(user, so);
			SetLevelParams(so);

			// When drawings are shown, the level text is replaced by collected versus total parts,
			// for example 2 of 5.
			Level.Set(!_showDrawingsCount
					  ? Localizer.Instance.Localize("forms-techInfo-level", so.Level, so.MaxLevel)
					  : Localizer.Instance.Localize("forms-techInfo-drawingsCount", _drawingsCollected, _drawingsCount));
		}

		protected void SetLevelParams(Core.Model.Gameplay.Common.SceneObjects.SceneObject so)
		{
			IsDeveloped.Set(so.Level > 0);
			SetTextColor(so.Level, so.MaxLevel);

			var wasInProgress = IsInProgress.Value;
			IsInProgress.Set(so.ConstructionInfo.IsInProgress);
			ShowTime.Set(IsInProgress.Value);

			// By precedence this reads as (no missing objects and level 0) or in progress. A node
			// is therefore available when it is unlocked but not yet researched, or while it is
			// being researched.
			IsAvailable.Set(so.Buyable.MissingObjects == null && so.Level == 0 || IsInProgress);
			// Resubscribing lets Subscribe add or drop the normalized-tick listener that drives
			// the timer.
			if (wasInProgress != IsInProgress)
			{
				MarkAsDirtyAndResubscribe();
			}
		}

		protected void SetDrawingsParams(UserReadGuard user, Core.Model.Gameplay.Common.SceneObjects.SceneObject so)
		{
			var drawing = user.Drawings.GetDrawingForTechnology(so.TypeId);
			var drawingInfo = StaticData.GetDrawingForTechnology(so.TypeId);
			_drawingsCount = drawingInfo != null ? drawingInfo.DrawingInfo.PartsCount : 0;
			_drawingsCollected = drawingInfo != null && drawing != null ? drawing.DrawingInfo.PartsCollected : 0;
			// The drawing count shows only for an undeveloped technology that has parts. It also
			// needs either no drawing record or at least one collected part, so a record with zero
			// parts hides it.
			_showDrawingsCount = so.Level == 0 && _drawingsCount > 0 && (drawing == null || drawing.DrawingInfo.PartsCollected > 0);

			var hasBcForClose = drawingInfo != null && drawingInfo.DrawingInfo.PricePerPart.BlackCrystals > 0;
			// If there is no level info for the next level, the null-conditional yields null and
			// the comparison is false.
			var hasBcForNext = so.Type.SaleableInfo.GetLevelInfo(so.NextLevel)?.Price.BlackCrystals > 0;
			IsBlackCrystalElement.Set(hasBcForClose || hasBcForNext);
		}

		public void OnOpenCallback()
		{
			// -1 is treated as no technology, so no info form opens.
			if (TechId != -1)
			{
				AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(Type, true));
			}
		}
	}
}
