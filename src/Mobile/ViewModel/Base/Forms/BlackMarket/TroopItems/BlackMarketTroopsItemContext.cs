/*
 * Builds the display state for one troop offer in the black market: its name, price after
 * discount, power text, icon and, for strategy units, a min/max power range. Set stores the unit
 * type before the shared item setup runs, and Refresh rebuilds price and stats on every pass. The
 * level requirement is recomputed only when gold or level has changed. Subscribing to experience
 * changes makes a level-up trigger a refresh, which can unlock the offer.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;


namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.TroopItems
{
	public class BlackMarketTroopsItemContext: BlackMarketItemBaseContext
	{
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly StringProperty MinValue = new StringProperty();
		public readonly StringProperty MaxValue = new StringProperty();
		public readonly StringProperty Power = new StringProperty();
		public readonly BoolProperty IsStrategyUnit = new BoolProperty();
		
		public readonly IntProperty UnitType = new IntProperty();
		public readonly StringProperty RequiredLevel = new StringProperty();
		public readonly StringProperty TypeSprite = new StringProperty();		
		public readonly StringProperty GoldMoneyCount = new StringProperty();
		
		public readonly IntProperty TroopCategoryId = new IntProperty();

		/// <summary>
		/// Unit price in gold, truncated from the resource value; the extended context multiplies
		/// it by the chosen quantity.
		/// </summary>
		protected long PriceInGoldMoney;

		/// <summary>
		/// Starts at negative infinity so the first Refresh always recomputes requirements, since
		/// the absolute difference from any real gold amount is infinite.
		/// </summary>
		private double _tempGoldMoney = double.NegativeInfinity;
		private int _tempLevel;
		
		public readonly IntProperty TypeId = new IntProperty();
		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();
		
		public BlackMarketTroopsItemContext()
		{
		}

		/// <summary>
		/// Type.Value must be non-null here because its Id is read directly; Type and TypeId are
		/// filled before the base Set runs.
		/// </summary>
		public override void Set(Parameters value)
		{
			Type.Set(value.Type);
			TypeId.Set(Type.Value.Id);
			base.Set(value);						
		}
		
		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Experience.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			Name.Set(TroopsHelper.GetTroopNameString(user, Type.Value));
			// The shop price is fetched by type id and passed through the discount check before
			// the unit info reads its gold amount.
			var price = user.Shop.GetBlackMarketPrice(TypeId);
			CheckDiscountAndGetActualPrice(user, StaticDiscountTypeId.BlackMarket, price, TypeId);
			SetCommonUnitInfo(user, price);

			var currentGold = user.Resources.Raw.GoldMoney;
			// The requirement status is recomputed only when gold has moved by more than 0.01 or
			// the level has changed since the last recompute.
			if (Math.Abs(_tempGoldMoney - currentGold) > 0.01 || _tempLevel != user.Experience.Level)
			{
				_tempGoldMoney = user.Resources.Raw.GoldMoney;
				_tempLevel = user.Experience.Level;
				RefreshRequirmentsStatus(user);
			}
		}
		
		/// <summary>
		/// Fills the price, category, kind, power text and icon. For units with support parameters
		/// it also fills the min/max range.
		/// </summary>
		private void SetCommonUnitInfo(UserReadGuard user, Resources price)
		{

			PriceInGoldMoney = (long)price.GoldMoney;

			GoldMoneyCount.Set(PriceInGoldMoney);
			
			var troopsKindId = Type.Value.TroopsInfo.KindId;

			// A unit counts as a strategy unit exactly when its troops info carries support
			// parameters; the level requirement uses the same test.
			IsStrategyUnit.Set(Type.Value.TroopsInfo.SupportParameters != null);
			
			TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(Type.Value.Id));

			UnitType.Set((int)troopsKindId);
			// Kinds other than these three leave Power and TypeSprite unchanged.
			switch (troopsKindId)
			{
				case TroopsKindId.Attacking:
					Power.Set(TroopsHelper.GetAttackString(user, Type, Controls.TroopsOwnerType.Own, true));
					TypeSprite.Set("attack_icon");
					break;
				case TroopsKindId.Defensive:
					Power.Set(TroopsHelper.GetDefenderString(user, Type, Controls.TroopsOwnerType.Own, true));
					TypeSprite.Set("defence_icon");
					break;
				case TroopsKindId.Recon:
					Power.Set(TroopsHelper.GetReconString(user, Type, Controls.TroopsOwnerType.Own, false));
					TypeSprite.Set("spy_action_icon");
					break;
			}

			// Non-strategy units stop here, so MinValue and MaxValue keep whatever they held
			// before.
			if (Type.Value.TroopsInfo.SupportParameters == null) return;
			
			var info = Type.Value.TroopsInfo.SupportParameters;
			
			switch (troopsKindId)
			{
				case TroopsKindId.Attacking:
					// The range runs from the current attack power up to that plus the support
					// maximum, e.g. power 120 with MaxAttack 30 gives 120 to 150.
					var minAttack = (int)user.Troops.GetAttackPower(Type);
					MinValue.Set(minAttack);
					MaxValue.Set(minAttack + (int) info.MaxAttack);
					break;
				case TroopsKindId.Defensive:
					var def = (int)info.MaxDefence;
					var defInfantry = (int)user.Troops.GetDefenderPower(Type, TroopsGroupId.Infantry);
					var defArmoured = (int)user.Troops.GetDefenderPower(Type, TroopsGroupId.Armoured);
					var defArtillery = (int)user.Troops.GetDefenderPower(Type, TroopsGroupId.Artillery);
					var defAerospace = (int)user.Troops.GetDefenderPower(Type, TroopsGroupId.Aerospace);
					// Defence varies by attacker group, so the minimum is the weakest group and
					// the maximum is the strongest plus MaxDefence: with 80, 95, 60 and 110 and
					// MaxDefence 20, the range is 60 to 130.
					var values = new []{ defInfantry, defArmoured, defArtillery, defAerospace };
					MinValue.Set(values.Min());
					MaxValue.Set(values.Max() + def);
					break;
				case TroopsKindId.Recon:
					var power = (int)user.Troops.GetReconPower(Type);
					MinValue.Set(power);
					MaxValue.Set(power + (int) info.MaxIntelligence);
					break;
			}
		}
		
		private void RefreshRequirmentsStatus(UserReadGuard user)
		{
			// Strategy units use a separate minimum level from ordinary troops.
			var levelReq = Type.Value.TroopsInfo.SupportParameters != null ? StaticData.Current.BlackMarketData.StrategyTroopsMinimalUserLevel : StaticData.Current.BlackMarketData.TroopsMinimalUserLevel; 
			IsAvailable.Set(user.Experience.Level >= levelReq);
			// The required-level text is written only while the offer is locked.
			if(!IsAvailable)
				RequiredLevel.SetLocalizedValue("forms-blackMarket-troops-requiredLevel",levelReq);

		}

		/// <summary>
		/// Opens the unit info form for this type and marks the black market as its source.
		/// </summary>
		public void OnOpenCallback()
		{
			AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(Type, UnitInfoContext.UnitSource.BlackMarket));
		}
	}
}
