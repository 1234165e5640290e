/*
 * Drives a treasure-box form where the user picks one of three magic balls, and shows a
 * gift-discount offer when one is active. Initialize builds the balls with OnBallChooseHandler as
 * their callback. Refresh closes the form when there is neither a treasure nor a gift discount,
 * and fills the offer otherwise. A ball pick reads the treasure prototype id and runs
 * OpenTreasureBoxCmd. _openingBoxesInProgress locks all balls from the command's start until it
 * finishes.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Network.GameServer;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.TreasureBox
{
	public class TreasureBoxContext : FormContext<TreasureBoxContext>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public readonly ContextList<MagicBallContext> MagicBalls = new ContextList<MagicBallContext>();
		public readonly StringProperty DiscountPercent = new StringProperty();
		public readonly BoolProperty DiscountShow = new BoolProperty();
		public readonly BoolProperty JustPlayedTheGame = new BoolProperty();
		/// <summary>
		/// Built once in the constructor through GetSpecialOfferContext, so subclasses can supply a
		/// different offer context; it is filled later by InitTreasureBoxDiscount.
		/// </summary>
		public readonly AggressivePackContext SpecialOffer;
		public readonly StringProperty SpecialOfferTime = new StringProperty();
		public readonly StringProperty DiscountAttempts = new StringProperty();
		public readonly BoolProperty DiscountAttemptsShow = new BoolProperty();
		public readonly StringProperty BallsTitle = new StringProperty(Localizer.Instance.Localize("forms-treasureBox-containerBoxTitleChooseChest"));
		public readonly IntProperty SelectedBallId = new IntProperty();

		/// <summary>
		/// One ball context is created per id, so the form always has exactly these three balls.
		/// </summary>
		private static readonly int[] BallIds = { 1, 2, 3 };

		/// <summary>
		/// True between the command's start and finish callbacks; it blocks further picks and is
		/// mirrored onto every ball by UpdateBoxesState.
		/// </summary>
		private bool _openingBoxesInProgress;
		/// <summary>
		/// Discount percent rounded to a multiple of 5; protected so subclasses can read it after
		/// InitTreasureBoxDiscount runs.
		/// </summary>
		protected double DiscountValue;

		public TreasureBoxContext()
		{
			// The virtual call runs before any subclass constructor body, so an override must not
			// rely on fields that body sets.
			SpecialOffer = GetSpecialOfferContext();
		}

		protected virtual AggressivePackContext GetSpecialOfferContext()
		{
			return new AggressivePackContext();
		}

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.SetLocalizedValue("forms-wheelOfFortune-headerTitle");

			MagicBalls.Set(BallIds.Select(i =>
				new MagicBallContext.Params { 
					BallID = i, 
					Callback = OnBallChooseHandler
				}));

			// Balls start openable because no opening is in progress yet.
			UpdateBoxesState();
		}

		protected override void OnEnabled()
		{
			// Cleared each time the form is enabled, so the flag only reflects a box opened during
			// the current showing.
			JustPlayedTheGame.Set(false);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.EnableOnNormalized(user);
			Subscriber.Enable(user.Quests.StatesChanged);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if(user.GlobalEvents.GiftDiscount == null)
			{
				return;
			}

			// The countdown text is empty when no time is known or it has run out; otherwise it is
			// formatted with three date parts.
			TimeSpan? leftTime = GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user);
			string tempString = (leftTime != null && leftTime.Value.TotalSeconds > 0) ? FormatHelper.GetDateTimeString(leftTime.Value, DateFormatModes.ThreeValues, false, false, false, false) : string.Empty;
			SpecialOfferTime.Set(tempString);
		}

		public static bool IsTreasureExists(UserReadGuard user)
		{
			return user.GlobalEvents.Treasure != null || user.GlobalEvents.GiftDiscount != null;
		}

		protected override void Refresh(UserReadGuard user)
		{
			// With neither a treasure nor a gift discount the form has nothing to show, so it
			// closes itself and skips the rest of the refresh.
			if(!IsTreasureExists(user))
			{
				Close();
				return;
			}

			if (user.GlobalEvents.GiftDiscount != null)
			{
				InitTreasureBoxDiscount(user);
			}
		}

		protected virtual void InitTreasureBoxDiscount(UserReadGuard user)
		{
			QuestState questState = user.GlobalEvents.GiftDiscount;
			if (questState == null)
			{
				return;
			}

			QuestDepositDiscount discount = AppModel.Payments.GetDiscountPackByOs(questState.DiscountItems);
			if (discount == null)
			{
				return;
			}

			// Stays 0 when the discount data or its per-prototype map is missing, or when the map
			// has no entry for this quest prototype.
			int discountLeft = 0;
			if (user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
			{
				user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(questState.PrototypeId, out discountLeft);
			}

			SpecialOffer.Set(new AggressivePackContext.Params
			{
				State = UserRef.Make(user, user.GlobalEvents.GiftDiscount),
				SwitchTrophyItemValues = false,
				Callback = null,
				Discount = discount,
				RefreshContext = true,
				CreatedAsSpecialOffer = true,
				ColorIndex = 0
			});

			// Example: AmountOld 100 and AmountNew 73 give 27 percent. Then 27 / 5 = 5.4 rounds to
			// 5, so DiscountValue is 25 and DiscountPercent gets -25.
			double discountDbkValue = System.Math.Round((discount.AmountOld - discount.AmountNew) / discount.AmountOld * 100);
			DiscountValue = System.Math.Round(discountDbkValue / 5) * 5;
			DiscountPercent.Set(-DiscountValue);
			// Remaining attempts are shown only when more than one is left.
			DiscountAttemptsShow.Set(discountLeft > 1);
			if (discountLeft > 1)
			{
				DiscountAttempts.Set(Localizer.Instance.Localize("form-wheelOfFortune-discountAttempts", discountLeft));
			}
			// Once DiscountShow is true, OnBallChooseHandler ignores ball picks.
			DiscountShow.Set(true);

			BallsTitle.Set(Localizer.Instance.Localize("forms-treasureBox-containerBoxTitleSale"));
		}

		private void OnBallChooseHandler(int ballId)
		{
			// Picks are refused while a discount is displayed or another box is opening; both
			// cases only log a warning.
			if(DiscountShow.Value)
			{
				Log.Warn("TreasureBox: Discount is showing already");
				return;
			}
			if(_openingBoxesInProgress)
			{
				Log.Warn("TreasureBox: Cannot open box: another one is opening already");
				return;
			}

			int treasureBoxPrototypeId;

			// The user guard is disposed before the command is created, so only the prototype id
			// is carried out of it.
			using (UserReadGuard user = AppModel.ReadUser())
			{
				QuestState treasure = user.GlobalEvents.Treasure;
				if (treasure == null)
				{
					Log.Error("TreasureBox: Failed to open box - user.GlobalEvents.Treasure is null");
					return;
				}
				treasureBoxPrototypeId = treasure.PrototypeId;
			}

			// Starting marks the opening as in progress and locks the balls, and success sets
			// JustPlayedTheGame. Finishing unlocks the balls and records which ball was chosen.
			new OpenTreasureBoxCmd(ballId, treasureBoxPrototypeId).IfStarting(cmd =>
			{
				_openingBoxesInProgress = true;
				UpdateBoxesState();
			}).IfOk(_ =>
			{
				JustPlayedTheGame.Set(true);
			}).IfFinished(_ =>
			{
				_openingBoxesInProgress = false;
				SelectedBallId.Set(ballId);
				UpdateBoxesState();
			}).Execute();
		}

		private void UpdateBoxesState()
		{
			// Each ball is told whether it may be opened, which holds only while no opening is in
			// progress.
			foreach(var ball in MagicBalls)
			{
				ball.UpdateOpenableState(!_openingBoxesInProgress);
			}
		}
	}
}
