/*
 * Builds the skill tree screen from the static tree layout and lets the player mark researched
 * skill levels for discarding, then applies those marks. Initialize lays out rows of three item
 * contexts, one row per tree Y. Refresh updates every item, the sound flag, the points label and
 * the change button. OnChange enters change mode. Each DiscardPoint call adds one pending level to
 * PointsToDiscardList and refreshes all items, which read that dictionary through
 * GetPointsToDiscard and IsResearchedOrInProgress. OnApply copies the marks into the user model
 * and then confirms or charges before ApplyDiscard runs a discard command, whose completion leaves
 * change mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Skills.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup;

namespace Assets.Mobile.ViewModel.Base.Forms.Obelisk
{
	public class ObeliskContext : FormContext<ObeliskContext>
	{
		/// <summary>
		/// Last point count read from the user; it only feeds the localized points label.
		/// </summary>
		private int _skillPoints;
		/// <summary>
		/// Set by OnApply so that the next Refresh leaves change mode; CancelEditMode resets it.
		/// </summary>
		private bool _cancelOnRefresh;
		public readonly Assets.Core.ViewModel.Common.Contextes.Core.Collection<TreeRowContext<SkillsItemContext>> SkillTreeRows = new Assets.Core.ViewModel.Common.Contextes.Core.Collection<TreeRowContext<SkillsItemContext>>();

		public readonly BoolProperty ShowHelp = new BoolProperty();
		public readonly BoolProperty ChangeModeEnabled = new BoolProperty();
		public readonly StringProperty SkillPoints = new StringProperty();
		public readonly IntProperty TabIndex = new IntProperty();
		public readonly BoolProperty EnableChangeButton = new BoolProperty();
		public readonly BoolProperty EnableFormSound = new BoolProperty();
		public readonly IntProperty DiscardPointsCount = new IntProperty();
		public readonly IntProperty ScrollIndex = new IntProperty();
		public readonly BoolProperty ScrollReset = new BoolProperty();

		/// <summary>
		/// Pending discards while in change mode: skill type id to the number of levels marked.
		/// Items subtract these from their shown level, and their sum is shown next to the points.
		/// </summary>
		protected readonly Dictionary<int, int> PointsToDiscardList = new Dictionary<int, int>();

		public ObeliskContext()
		{
		}

		protected override void Initialize(UserReadGuard user)
		{
			TitleText.SetLocalizedValue("forms-obelisk-title");
			// Without static data the tree stays empty and the skill tree trigger is not fired.
			if (StaticData.Current == null)
			{
				return;
			}
			InitializeTree(user);
			if (AppModel.Triggers.Enabled)
			{
				AppModel.Triggers.SkillTreeOpened();
			}
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable<Skill>(user.Skills.OnChanged);
			Subscriber.Enable(user.Skills.OnDiscard);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (_cancelOnRefresh)
			{
				CancelEditMode();
			}
			RefreshAllSkills(user);
			// When the app is active the main scene's sound flag is used, otherwise the local
			// setting counts as on unless it is Disabled. A null result counts as off.
			EnableFormSound.Set(((AppModel.IsActive)
				? ((bool?)AppViewModel<MainSceneManager>.Impl.Context.IsSoundEnabled)
				: (AppModel.Settings.SoundEnabledLocal != SettingState.Disabled)) ?? false);
			RefreshSkillPoints(user);
			EnableChangeButton.Set(user.Skills.HasSkills);
		}

		protected override void OnEnabled()
		{
			ShowHelp.Set(false);
			CancelEditMode();
		}

		public void RefreshSkillPoints(UserReadGuard user)
		{
			_skillPoints = user.Skills.Points;
			string skillPoints = Localizer.Instance.Localize("forms-obelisk-points",
				_skillPoints);
			// Only in change mode is the pending total appended; for example, discards {3: 2, 7:
			// 1} give "<points text> (+3)".
			if ((bool)ChangeModeEnabled)
			{
				DiscardPointsCount.Set(PointsToDiscardList.Sum(pair => pair.Value));
				skillPoints = $"{skillPoints} (+{DiscardPointsCount.Value})";
			}
			SkillPoints.Set(skillPoints);
		}

		public int GetPointsToDiscard(int typeId)
		{
			int pointsToBuy;
			// TryGetValue leaves the out value at 0, so types with no marks report 0.
			PointsToDiscardList.TryGetValue(typeId, out pointsToBuy);
			return pointsToBuy;
		}

		public void DiscardPoint(UserReadGuard user, SkillsItemContext item)
		{
			// Clicks on items that cannot be discarded change nothing.
			if (!(bool)item.AvailableToDiscard)
			{
				return;
			}
			int techTypeId = item.Type.Id;
			if (PointsToDiscardList.ContainsKey(techTypeId))
			{
				PointsToDiscardList[techTypeId]++;
			}
			else
			{
				PointsToDiscardList[techTypeId] = 1;
			}
			// Every item is refreshed, not only this one. One more pending level can change
			// whether other skills may be discarded through the dependency check in
			// IsResearchedOrInProgress.
			RefreshDiscardForAll(user);
		}

		public void ClearDiscardPoints(int typeId)
		{
			PointsToDiscardList.Remove(typeId);
		}

		/// <summary>
		/// Tree X and Y are 1-based and become 0-based indices. Rows are added until they cover the
		/// highest Y seen. For example, a first element at Y=3, X=2 makes GetRows(0, 2) add rows 0
		/// to 2, and the element is bound to the second item of row 2.
		/// </summary>
		private void InitializeTree(UserReadGuard user)
		{
			var records = new List<TreeRowContext<SkillsItemContext>>();
			int maximumHeight = 0;
			List<TreeElement> treeInfo = StaticData.Current.SkillTreeData;
			foreach (var item in treeInfo)
			{
				int x = (item.X - 1);
				int y = (item.Y - 1);
				if (y > maximumHeight)
				{
					maximumHeight = y;
				}
				while (records.Count <= maximumHeight)
				{
					records.AddRange(GetRows(records.Count, maximumHeight));
				}
				TreeRowContext<SkillsItemContext> row = records[y];
				SkillsItemContext skillsItemContext = row.Elements[x];
				skillsItemContext.Set(user, GetState(item));
			}
			SkillTreeRows.Set(records);
			// Sets the scroll position to the value of LastResearchedSkill.
			ScrollIndex.Set(user.Skills.LastResearchedSkill());
		}

		protected virtual void RefreshAllSkills(UserReadGuard user)
		{
			// SetActualData is called without a count, so each item keeps its current pending
			// discard count.
			foreach (var record in SkillTreeRows)
			{
				record.First.Value.SetActualData(user);
				record.Second.Value.SetActualData(user);
				record.Third.Value.SetActualData(user);
			}
		}

		private void RefreshDiscardForAll(UserReadGuard user)
		{
			foreach (var row in SkillTreeRows)
			{
				foreach (SkillsItemContext item in row)
				{
					RefreshDiscard(user, item);
				}
			}
			RefreshSkillPoints(user);
		}

		private void RefreshDiscard(UserReadGuard user, SkillsItemContext item)
		{
			// Items without a type are refreshed with 0 pending discards.
			item.SetActualData(user, (item.Type != null) ? GetPointsToDiscard(item.Type.Id) : 0);
		}

		/// <summary>
		/// Gives the level left after pending discards, or 0 for a null skill; level 4 with 1
		/// marked gives 3.
		/// </summary>
		protected int GetDiscardedLevel(Skill skill)
		{
			if (skill == null)
			{
				return 0;
			}
			int discardedCount;
			PointsToDiscardList.TryGetValue(skill.TypeId, out discardedCount);
			return skill.ConstructionInfo.Level - discardedCount;
		}

		public bool IsResearchedOrInProgress(UserReadGuard user, int typeId)
		{
			SkillsItemContext skillRecordContext = FindSkillTreeElementContext(typeId);
			if (skillRecordContext == null)
			{
				return false;
			}
			Skill skill = skillRecordContext.GetSkill(user);
			if (skill == null)
			{
				return false;
			}
			// A skill counts if any level is left after pending discards, or if it is being
			// researched.
			return GetDiscardedLevel(skill) > 0 || skill.ConstructionInfo.IsInProgress;
		}

		/// <summary>
		/// Scans row by row and returns the first item whose type matches, or null.
		/// </summary>
		protected SkillsItemContext FindSkillTreeElementContext(int typeId)
		{
			foreach (var row in SkillTreeRows)
			{
				foreach (SkillsItemContext item in row)
				{
					if (item.Type != null && (item.Type.Id == typeId))
					{
						return item;
					}
				}
			}
			return null;
		}

		protected SkillsItemContext.State GetState(TreeElement item)
		{
			var result = new SkillsItemContext.State()
			{
				DataElement = item,
				Obelisk = this
			};
			return result;
		}

		/// <summary>
		/// Lazily yields height - count + 1 new rows, each holding three fresh items, and none when
		/// count is already above height.
		/// </summary>
		protected IEnumerable<TreeRowContext<SkillsItemContext>> GetRows(int count, int height)
		{
			while (count <= height)
			{
				yield return new TreeRowContext<SkillsItemContext>(GetItemContext(), GetItemContext(), GetItemContext());
				++count;
			}
		}

		/// <summary>
		/// Subclasses can override this to supply a different item context.
		/// </summary>
		protected virtual SkillsItemContext GetItemContext()
		{
			return new SkillsItemContext();
		}

		/// <summary>
		/// Сброс очков
		/// </summary>
		private void ClearAllDiscardPoints()
		{
			PointsToDiscardList.Clear();
		}

		private void ApplyDiscard()
		{
			// The marks are copied, so the command gets its own dictionary that CancelEditMode's
			// Clear cannot change.
			var skillsToDiscard = PointsToDiscardList.ToDictionary(x => x.Key, x => x.Value);
			if (BlackMarketItemHelper.IsSkillsDiscardItemEnabled())
			{
				var cmd = new DiscardPointsByItemCmd(skillsToDiscard);
				// Either command, once finished, leaves change mode and marks the form dirty so it
				// refreshes.
				cmd.IfFinished(cmd1 =>
				{
					CancelEditMode();
					MarkAsDirty();
				}).Execute();
			}
			else
			{
				var cmd = new DiscardPointsCmd(skillsToDiscard);
				cmd.IfFinished(cmd1 =>
				{
					CancelEditMode();
					MarkAsDirty();
				}).Execute();
			}
		}

		private void SaveSelectedSkillsToModel()
		{
			// Existing entries in the model's SkillsToDiscard are overwritten per type. OnChange
			// cleared the list when change mode began.
			using (UserEditGuard user = AppModel.EditUserOrUseCurrent())
			{
				foreach (var pair in PointsToDiscardList)
				{
					user.Skills.SkillsToDiscard[pair.Key] = pair.Value;
				}
			}
		}

		/// <summary>
		/// Change mode is switched off before the refresh, so the points label drops its "(+n)"
		/// part. Clearing the marks makes every item refresh with 0 pending discards.
		/// </summary>
		private void CancelEditMode()
		{
			ChangeModeEnabled.Set(false);
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				ClearAllDiscardPoints();
				RefreshDiscardForAll(user);
			}
			_cancelOnRefresh = false;
		}

		public void OnHelp()
		{
			ShowHelp.Set(!(bool)ShowHelp);
		}

		public void OnUp()
		{
			ScrollReset.Set(!ScrollReset.Value);
		}

		/// <summary>
		/// Does nothing when the user has no skills. Otherwise it clears the model's discard list,
		/// turns on change mode, and refreshes the label and items.
		/// </summary>
		public void OnChange()
		{
			if (!(bool)EnableChangeButton)
			{
				return;
			}
			using (UserEditGuard user = AppModel.EditUserOrUseCurrent())
			{
				user.Skills.SkillsToDiscard.Clear();
			}
			ChangeModeEnabled.Set(true);
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				RefreshSkillPoints(user);
				RefreshDiscardForAll(user);
			}
		}

		public void OnCancel()
		{
			CancelEditMode();
			MarkAsDirty();
		}

		/// <summary>
		/// There are three paths. If the user has never discarded, a confirmation dialog runs
		/// ApplyDiscard on Yes. Otherwise, with the discard item enabled, the buy-and-use popup
		/// opens. In all other cases the mini bank validates the price and calls ApplyDiscard on
		/// OK. _cancelOnRefresh is set first so that the next refresh leaves change mode.
		/// </summary>
		public virtual void OnApply()
		{
			SaveSelectedSkillsToModel();
			_cancelOnRefresh = true;
			ILocalizator localizator = Localizer.Instance;
			bool firstConfirmationEnabled;
			Resources discardCost;
			using (UserReadGuard user = AppModel.ReadUser())
			{
				firstConfirmationEnabled = user.Skills.PointDiscardsCount == 0;
				discardCost = user.Skills.GetDiscardPrice();
			}
			if (firstConfirmationEnabled)
			{
				AppViewModel.Dialogs.OpenMessageBox(
					localizator.Localize("forms-obelisk-firstDiscardConfirmation"), DialogResult.Yes | DialogResult.No,
					false, result =>
					{
						if (result == DialogResult.Yes)
						{
							ApplyDiscard();
						}
					}, buttonColor: ButtonColor.Red);
			}
			else if (BlackMarketItemHelper.IsSkillsDiscardItemEnabled())
			{
				AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, BuyAndUseItemParamsBuilder.BuildForDiscardSkills());
			}
			else
			{
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
				{
					Price = discardCost,
					OnOkCallback = ApplyDiscard,
					DescriptionText = localizator.Localize("popup-skillPointsDiscard-description"),
					ButtonText = localizator.Localize("popup-skillPointsDiscard-apply")
				});
			}
		}
	}
}
