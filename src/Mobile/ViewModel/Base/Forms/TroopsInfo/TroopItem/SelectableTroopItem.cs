/*
 * Represents one troop type in a selection list. Set fills the display fields from Params, and a
 * TroopsSliderContext holds the chosen count. After OnEnabled, each slider change that differs
 * from the last handled quantity raises OnSupportGroupChange and recalculates the antigen and the
 * attack, defense and recon totals for the owner type. It then raises the selection events and
 * rewrites the power label. SetSelectorValueManualy moves the slider while suppressing
 * OnSelectedCountChange for that change, and RestictMaxToopsAmount caps the slider by an antigen
 * budget.
 */
using System;
using System.Globalization;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using UnityEngine;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
	public class SelectableTroopItem : SimpleContext
	{
		public event Action<UserReadGuard, int, long, bool> OnSelectedCountChange;
		public event Action<UserReadGuard, int> OnSelectionChanged;
		public event Action OnSupportGroupChange;

		public readonly BoolProperty IsLocked = new BoolProperty();
		public readonly StringProperty Power = new StringProperty();
		public readonly StringProperty SingleTroopAntigen = new StringProperty();
		public readonly LongProperty Count = new LongProperty();
		public readonly IntProperty GroupIconId = new IntProperty();
		/// <summary>
		/// Required: the selection properties below read their value, limits and state through it.
		/// </summary>
		public readonly TroopsSliderContext Slider;

		public readonly DoubleProperty SelectedTroopsAntigen = new DoubleProperty();

		public readonly DoubleProperty TroopSpeed = new DoubleProperty();
		public readonly IntProperty TroopAttack = new IntProperty();
		public readonly IntProperty TroopDefense = new IntProperty();
		public readonly IntProperty TroopIntelligence = new IntProperty();

		private SceneObjectType _sceneObjectType;
		private TroopMutationType _troopMutationType;
		private TroopsOwnerType _troopsOwnerType;
		private int _prevQuantity;
		private double _speed;
		/// <summary>
		/// Set by SetSelectorValueManualy and cleared at the end of the next handled change.
		/// </summary>
		private bool _isManualSelection;

		public SelectableTroopItem() : this(new TroopsSliderContext())
		{}

		public SelectableTroopItem(TroopsSliderContext slider)
		{
			// A null slider is rejected at construction because the selection members depend on
			// it.
			if(slider == null)
			{
				throw new ArgumentNullException("slider", "Slider context is null");
			}
			Slider = slider;
		}

		public bool EntirelySelected
		{
			get
			{
				return Slider.IsEntirelySelected;
			}
		}

		/// <summary>
		/// Количество войск, которое ещё можно выбрать
		/// </summary>
		public int SpareCountForSelection
		{
			get
			{
				return Slider.SpareCountForSelection;
			}
		}

		public int SelectedQuantity
		{
			get
			{
				return Slider.Value;
			}
		}

		public long MaxQuantity
		{
			get
			{
				// Total troops available as last given to Set, not the slider's current limit.
				return Count != null ? Count.Value : 0;
			}
		}

		/// <summary>
		/// True when Set received a Bunker location; it is passed along with OnSelectedCountChange.
		/// </summary>
		public bool MarkedAsBunker { get; private set; }

		private bool IsMutationAvailable
		{
			get
			{
				// True when the mutation type is Forbidden or the slider allows no troops; Set and
				// RestictMaxToopsAmount copy it into IsLocked.
				return (_troopMutationType == TroopMutationType.Forbidden) || (Slider.MaxValue == 0);
			}
		}

		protected override void OnEnabled()
		{
			Slider.OnSelectedValueChanged += ChangeSelectedValue;
		}

		public void Set(UserReadGuard user, Params data)
		{
			// A null type leaves every field as it was.
			if (data.SoType == null)
			{
				return;
			}

			_sceneObjectType = data.SoType;
			_troopMutationType = data.MutationType;
			// A Bunker order or the this-user-in-bunker category forces Foreign ownership for
			// power calculations; otherwise the given owner type is kept.
			_troopsOwnerType = GetTroopsOwnerType(data.TroopsOwnerType, data.OrderId, data.Category);
			_speed = user.Troops.GetPureSpeed(data.SoType);
			MarkedAsBunker = data.LocationType == TroopsLocationType.Bunker;

			Count.Set(data.Count);
			SingleTroopAntigen.Set(GetSingleTroopsAntigenText(user, data.SoType));
			IsLocked.Set(IsMutationAvailable);
			GroupIconId.Set((int)TroopsHelper.GetTroopsGroupIconId(data.SoType.TroopsInfo.GroupId));

			// The count is narrowed from long to int for the slider.
			Slider.Set((int)data.Count);
			// Power is computed after the slider is set, so it uses the slider's starting
			// selection.
			Power.Set(GetPowerInfo(user, SelectedQuantity, data.SoType));
		}

		private static TroopsOwnerType GetTroopsOwnerType(TroopsOwnerType initialOwnerType, TroopsOrderId orderId, TroopsFilterCategories category)
		{
			if(orderId == TroopsOrderId.Bunker || category == TroopsFilterCategories.ThisUserInBunker)
			{
				return TroopsOwnerType.Foreign;
			}

			return initialOwnerType;
		}

		private static string GetSingleTroopsAntigenText(UserReadGuard user, SceneObjectType sot)
		{
			if(sot == null)
			{
				return string.Empty;
			}

			// Example: a level-1 antigen of 10 and a current per-troop value of 7 give "7 (10 -
			// 3)". When the current value is at least the full one, only "7" is shown.
			int fullAntigen = Mathf.Abs((int)sot.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1).Antigen);
			int rest = Mathf.Abs((int)TroopsParametersHelper.GetSingleTroopAntigen(user, sot.Id));
			int diff = fullAntigen - rest;
			return diff <= 0 ? (rest).ToString(CultureInfo.InvariantCulture) : String.Format("{0} ({1} - {2})", rest, fullAntigen, diff);
		}

		private static string GetPowerInfo(UserReadGuard user, int count, SceneObjectType soType)
		{
			string localizationKey;
			double power;
			// Kinds other than attacking, defensive and recon produce an empty label.
			switch (soType.TroopsInfo.KindId)
			{
				case TroopsKindId.Attacking:
					localizationKey = "forms-unitInfo-attackLabel";
					power = user.Troops.GetAttackPower(soType);
					break;
				case TroopsKindId.Defensive:
					localizationKey = "forms-unitInfo-defenseLabel";
					power = user.Troops.GetAverageDefenderPower(soType);
					break;
				case TroopsKindId.Recon:
					localizationKey = "forms-unitInfo-reconLabel";
					power = user.Troops.GetReconPower(soType);
					break;
				default:
					return string.Empty;
			}
			// Example: 3 troops at power 12.4 give 37.2, shown as the localized label followed by
			// 37.
			return string.Format("{0} {1}", Localizer.Instance.Localize(localizationKey), Math.Round(count * power));
		}

		public void SetSelectorValueManualy(int val)
		{
			// Returns early when the slider already holds the value, leaving the manual flag
			// untouched.
			if(SelectedQuantity == val)
			{
				return;			
			}

			_isManualSelection = true;
			Slider.SetSelectorValue(val);
		}

		private void ChangeSelectedValue(int quantity)
		{
			// Changes that arrive before Set has supplied a type, or that repeat the last handled
			// quantity, are ignored.
			if(_sceneObjectType == null || quantity == _prevQuantity)
			{
				return;
			}

			_prevQuantity = quantity;

			// Raised before the totals are recalculated, so handlers still see the previous
			// totals.
			if (OnSupportGroupChange != null)
			{
				OnSupportGroupChange();
			}

			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				CalculateAntigenInfo(user);
				CalculateTroopInfo(user);

				// A manual selection still raises OnSelectionChanged, but not
				// OnSelectedCountChange.
				if(OnSelectedCountChange != null && !_isManualSelection)
				{
					OnSelectedCountChange(user, _sceneObjectType.Id, quantity, MarkedAsBunker);
				}
				if(OnSelectionChanged != null)
				{
					OnSelectionChanged(user, _sceneObjectType.Id);
				}
				if (_isManualSelection)
				{
					_isManualSelection = false;
				}
				// The power label uses the new quantity passed in by the slider.
				Power.Set(GetPowerInfo(user, quantity, _sceneObjectType));
			}
		}

		public void CalculateTroopInfo(UserReadGuard user)
		{
			// Each total is the per-troop power for this owner type times the slider's current
			// value; intelligence uses recon power.
			TroopAttack.Set(TroopsHelper.GetPower(user, _sceneObjectType, TroopsKindId.Attacking, _troopsOwnerType) * SelectedQuantity);
			TroopDefense.Set(TroopsHelper.GetPower(user, _sceneObjectType, TroopsKindId.Defensive, _troopsOwnerType) * SelectedQuantity);
			TroopIntelligence.Set(TroopsHelper.GetPower(user, _sceneObjectType, TroopsKindId.Recon, _troopsOwnerType) * SelectedQuantity);
			// Speed shows 0 with nothing selected; otherwise it is the per-troop pure speed.
			TroopSpeed.Set(SelectedQuantity != 0 ? _speed : 0);
		}

		public void CalculateAntigenInfo(UserReadGuard user)
		{
			if (_sceneObjectType == null)
			{
				return;
			}
			// The helper is given the selected count, and its result is stored as an absolute
			// integer.
			SelectedTroopsAntigen.Set(Mathf.Abs((int)TroopsParametersHelper.GetSingleTroopAntigen(user, _sceneObjectType.Id, SelectedQuantity)));
		}

		public void UnselectMaxTroopsAmount()
		{
			// Clearing the selection is left to the slider's own reset.
			Slider.Reset();
		}

		public void SelectMaxTroopsAmount()
		{}

		public void RestictMaxToopsAmount(UserReadGuard user, double maxAntigen)
		{
			if(_sceneObjectType == null)
			{
				return;
			}
			// The slider recalculates its limit from the antigen budget. IsLocked is refreshed
			// because the maximum may now be 0.
			Slider.Set(user, _sceneObjectType.Id, maxAntigen);
			IsLocked.Set(IsMutationAvailable);
		}

		/// <summary>
		/// Input for Set; a null SoType makes Set do nothing.
		/// </summary>
		public struct Params
		{
			public SceneObjectType SoType;
			public TroopMutationType MutationType;
			public TroopsOwnerType TroopsOwnerType;
			public TroopsLocationType LocationType;
			public TroopsOrderId OrderId;
			public TroopsFilterCategories Category;
			public long Count;
		}
	}
}
