/*
 * Drives a form where the player picks alliance tactics effects to apply to the alliance named by
 * the form state: buffs when it is the player's own alliance, debuffs for any other. Refresh loads
 * the alliance and city info, the limits and deadline, builds one EffectItemExtendedContext per
 * matching effect type and sums the effects already applied. Each item reports its pending count
 * through ItemChange into _effectsReadyToApply, and UpdateData then recomputes the remaining
 * count, the assigned/limit text and whether items may still grow. OnApplyClick expands the
 * pending counts into effect ids and sends ApplyEffectsCmd. RefreshOnNormalized keeps the
 * countdown current and leaves the form once the deadline has passed.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using AllianceEffectsStaticData = Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Alliances.Tactics.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm
{
  public class AllianceEffectsFormContext : FormContext<AllianceEffectsFormContext.State>
  {
    /// <summary>
    /// Form parameters; AllianceId selects the alliance whose effects are listed and which receives
    /// the applied effects.
    /// </summary>
    public class State
    {
      public long AllianceId;
    }

    public readonly AllianceEmblemContext Emblem = new AllianceEmblemContext();
    public readonly StringProperty AllianceName = new StringProperty();
    public readonly StringProperty ShortName = new StringProperty();
    public readonly StringProperty AllianceCityName = new StringProperty();
    public readonly IntProperty AllianceCityLevel = new IntProperty();
    public readonly IntProperty AvailableCount = new IntProperty();
    public readonly BoolProperty IsPositiveEffects = new BoolProperty();
    public readonly ContextList<EffectItemExtendedContext> Effects = new ContextList<EffectItemExtendedContext>();
    public readonly StringProperty AssigningStr = new StringProperty();
    public readonly StringProperty Time = new StringProperty();
    public readonly BoolProperty HasSelectedItems = new BoolProperty();

    /// <summary>
    /// Total number of effects the player may assign, from GetEffectsCount; AvailableCount is this
    /// minus the pending total.
    /// </summary>
    private int _effectsCount;
    /// <summary>
    /// Sum of AppliedCount over all items, i.e. effects already on the target alliance; recomputed
    /// on every Refresh.
    /// </summary>
    private int _appliedCount;
    /// <summary>
    /// Remaining debuff slots on the target alliance, from its effects bonus; null when it has no
    /// bonus, in which case the static debuff total is the limit.
    /// </summary>
    private int? _maxDebuffsNumber;
    /// <summary>
    /// Tournament prototype id from the player's own alliance bonus; it is sent with the apply
    /// command and stored on locally added effects.
    /// </summary>
    private int _prototypeId;
    /// <summary>
    /// Expiry of the player's own alliance bonus; null until a bonus has been read, which keeps the
    /// countdown empty.
    /// </summary>
    private DateTime? _deadline;

    /// <summary>
    /// Pending selections: effect type id mapped to how many copies the player added but has not
    /// applied yet. Cleared on enable and whenever an apply command finishes.
    /// </summary>
    private readonly Dictionary<long, int> _effectsReadyToApply = new Dictionary<long, int>();

    public AllianceEffectsFormContext()
    {
    }

    /// <summary>
    /// Refreshes on tactics changes and also enables the normalized refreshes that update the
    /// countdown.
    /// </summary>
    protected override void Subscribe(UserReadGuard user)
    {
      Subscriber.Enable(user.Alliance.Tactics.OnChanged);
      Subscriber.EnableOnNormalized(user);
    }

    protected override void RefreshOnNormalized(UserReadGuard user)
    {
      // Remaining time until the deadline, or null when no deadline is known.
      TimeSpan? timeSpan = _deadline.HasValue ? _deadline.Value - AppModel.ServerTime.UtcNow : new TimeSpan?();
      if (timeSpan.HasValue)
      {
        // A negative remainder means the deadline has passed, so the form navigates back.
        if (timeSpan.Value.TotalSeconds < 0.0)
          OnBackClick();
      }
      Time.Set(GetTimeString(timeSpan));
    }

    protected override void Refresh(UserReadGuard user)
    {
      CheckEmptyState();
      SetAllianceInfo(CurrentState.AllianceId);
      // The target alliance's bonus supplies the debuff cap; the same variable is then reused for
      // the player's own alliance bonus, which supplies the deadline and prototype id.
      TacticsEffectsBonuses effectsBonus = user.Alliance.Tactics.GetEffectsBonus(CurrentState.AllianceId);
      _maxDebuffsNumber = effectsBonus != null ? effectsBonus.MaxDebuffsNumber : new int?();
      effectsBonus = user.Alliance.Tactics.EffectsBonus;
      if (effectsBonus != null)
      {
        // When the own bonus is null these keep the values from an earlier refresh.
        _deadline = effectsBonus.ExpirationDate;
        _prototypeId = effectsBonus.TournamentPrototypeId;
      }
      // Must be set before GetEffects, because IsAvailable filters effect types by this flag.
      IsPositiveEffects.Set(user.Alliance.HasAlliance && user.Alliance.Id == CurrentState.AllianceId);
      Effects.Set(user, GetEffects(user));
      // The item list has to be filled first, since the applied total is summed from its items.
      _appliedCount = 0;
      foreach (EffectItemExtendedContext effect in Effects)
        _appliedCount += effect.AppliedCount;
      _effectsCount = user.Alliance.Tactics.GetEffectsCount(IsPositiveEffects);
      // Passing true subscribes each item's ItemChange to OnItemChange; item changes call
      // UpdateData(false) so handlers are not attached from there.
      UpdateData(true);
    }

    protected override void OnEnabled()
    {
      _effectsReadyToApply.Clear();
    }

    /// <summary>
    /// Example: own alliance, AllianceBuffsTotal 10, _appliedCount 3, 2 pending, _effectsCount 5:
    /// AvailableCount 3, AssigningStr "5/10", and canAdd is true because 5 &lt; 10 and 3 &gt; 0.
    /// </summary>
    private void UpdateData(bool subscribe)
    {
      int usedEffectsCount = GetUsedEffectsCount();
      AvailableCount.Set(_effectsCount - usedEffectsCount);
      int totalLimit;
      // For debuffs with a known cap the limit is applied plus remaining slots, e.g. 4 applied and
      // 2 slots left gives 6.
      if (IsPositiveEffects)
        totalLimit = StaticData.Current.AllianceData.TacticsData.AllianceBuffsTotal;
      else if (_maxDebuffsNumber.HasValue)
        totalLimit = _appliedCount + _maxDebuffsNumber.Value;
      else
        totalLimit = StaticData.Current.AllianceData.TacticsData.AllianceDebuffsTotal;
      // One flag shared by all items; each item still checks its own per-type maximum in Refresh.
      bool canAdd = _appliedCount + usedEffectsCount < totalLimit && AvailableCount > 0;
      foreach (EffectItemExtendedContext effect in Effects)
      {
        int ownCount;
        // TryGetValue leaves ownCount at 0 for items with nothing pending.
        _effectsReadyToApply.TryGetValue(effect.Id, out ownCount);
        effect.Refresh(ownCount, canAdd);
        if (subscribe)
          effect.ItemChange += new Action<long, int>(OnItemChange);
      }
      AssigningStr.SetFormat("{0}/{1}", _appliedCount + usedEffectsCount, totalLimit);
      HasSelectedItems.Set(usedEffectsCount > 0);
    }

    /// <summary>
    /// Returns an empty string when there is no deadline or the remainder is zero or negative.
    /// </summary>
    private static string GetTimeString(TimeSpan? time)
    {
      if (time.HasValue && time.Value.TotalSeconds > 0.0)
        return FormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false, false, true);
      return string.Empty;
    }

    /// <summary>
    /// Reads the cached alliance note; city name and level are set only when the alliance has a
    /// city location that is a city. A missing note or city leaves earlier values in place.
    /// </summary>
    private void SetAllianceInfo(long aid)
    {
      Assets.Core.Model.Gameplay.Alliances.Notes.AllianceNote allianceNote = AppModel.AllianceNotes[aid];
      if (allianceNote == null)
        return;
      Emblem.Set(allianceNote.Logo, aid, allianceNote.Name);
      AllianceName.Set(allianceNote.Name);
      ShortName.Set(allianceNote.ShortName);
      if (!allianceNote.AllianceCityId.HasValue)
        return;
      Assets.Core.Model.Gameplay.Locations.Notes.LocationNote locationNote = AppModel.LocationNotes[allianceNote.AllianceCityId.Value];
      if (locationNote == null || !locationNote.IsCity)
        return;
      AllianceCityName.Set(locationNote.Name);
      AllianceCityLevel.Set(locationNote.CityInfo.Level);
    }

    /// <summary>
    /// Builds one item state per effect type matching the current side, with Count holding the
    /// applied count; only the first kept item gets ShowLine. Returns null when the helper has no
    /// data.
    /// </summary>
    private IEnumerable<EffectItemBaseContext.State> GetEffects(UserReadGuard user)
    {
      Dictionary<AllianceEffectsStaticData.AllianceTacticsEffectType, int> allEffectsWithCount = AllianceTacticsHelper.GetAllEffectsWithCount(user, CurrentState.AllianceId);
      if (allEffectsWithCount == null)
        return null;
      List<EffectItemBaseContext.State> states = new List<EffectItemBaseContext.State>();
      foreach (KeyValuePair<AllianceEffectsStaticData.AllianceTacticsEffectType, int> effectWithCount in allEffectsWithCount)
      {
        if (IsAvailable(effectWithCount.Key))
        {
          EffectItemBaseContext.State state = new EffectItemBaseContext.State();
          state.EffectType = effectWithCount.Key;
          state.Count = effectWithCount.Value;
          state.ShowLine = states.Count == 0;
          states.Add(state);
        }
      }
      return states;
    }

    /// <summary>
    /// Null types are never available; a type qualifies only when its applying type matches the
    /// buff or debuff side.
    /// </summary>
    public bool IsAvailable(AllianceEffectsStaticData.AllianceTacticsEffectType type)
    {
      if (type == null)
        return false;
      if (type.ApplyingType == AllianceEffectsStaticData.AllianceEffectApplyingType.Buff && (bool) IsPositiveEffects)
        return true;
      return (type.ApplyingType == AllianceEffectsStaticData.AllianceEffectApplyingType.Debuff && !IsPositiveEffects);
    }

    /// <summary>
    /// Stores the item's new pending total rather than a delta, so a later call for the same id
    /// overwrites it, then recomputes limits without resubscribing.
    /// </summary>
    private void OnItemChange(long id, int count)
    {
      _effectsReadyToApply[id] = count;
      UpdateData(false);
    }

    private int GetUsedEffectsCount()
    {
      int usedCount = 0;
      foreach (KeyValuePair<long, int> pendingEffect in _effectsReadyToApply)
        usedCount += pendingEffect.Value;
      return usedCount;
    }

    /// <summary>
    /// Repeats each id once per pending copy, e.g. {7: 2, 9: 1} gives [7, 7, 9].
    /// </summary>
    private List<long> GetReadyToApplyEffectsIds()
    {
      List<long> effectIds = new List<long>();
      foreach (KeyValuePair<long, int> pendingEffect in _effectsReadyToApply)
      {
        for (int index = 0; index < pendingEffect.Value; ++index)
          effectIds.Add(pendingEffect.Key);
      }
      return effectIds;
    }

    public void OnApplyClick()
    {
      // Without form state there is no target alliance to apply to.
      if (CurrentState == null)
        return;
      List<long> effectIds = GetReadyToApplyEffectsIds();
      using (UserReadGuard userReadGuard = AppModel.ReadUserOrUseCurrent())
      {
        // For another alliance the cached note gets each new effect at once, lasting
        // BonusesDurationHours from server time, so its note reflects them before a reload.
        if (CurrentState.AllianceId != userReadGuard.Alliance.Id)
        {
          Assets.Core.Model.Gameplay.Alliances.Notes.AllianceNote allianceNote = AppModel.AllianceNotes[CurrentState.AllianceId];
          if (allianceNote != null)
          {
            if (allianceNote.ActiveTacticsEffects == null)
              allianceNote.ActiveTacticsEffects = new List<AllianceTacticsEffect>();
            foreach (long id in effectIds)
            {
              List<AllianceTacticsEffect> activeEffects = allianceNote.ActiveTacticsEffects;
              AllianceTacticsEffect tacticsEffect = new AllianceTacticsEffect();
              tacticsEffect.ApplierAllianceId = userReadGuard.Alliance.Id;
              tacticsEffect.FromTime = AppModel.ServerTime.UtcNow;
              tacticsEffect.ToTime = AppModel.ServerTime.UtcNow.AddHours(AppModel.Settings.Features.AllianceCityFlag.BonusesDurationHours);
              tacticsEffect.TournamentPrototypeId = _prototypeId;
              tacticsEffect.TypeId = id;
              activeEffects.Add(tacticsEffect);
            }
          }
        }
      }
      ApplyEffectsCmd applyEffectsCmd = new ApplyEffectsCmd(CurrentState.AllianceId, _prototypeId, effectIds);
      // Input is blocked while the command runs; on finish it is unblocked, pending selections are
      // cleared and the form is marked dirty so it refreshes.
      applyEffectsCmd.IfStarting((notesCmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked)))
                     .IfFinished((notesCmd =>
                                      {
                                        AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                        _effectsReadyToApply.Clear();
                                        MarkAsDirty();
                                      }))
                     .IfError((cmd => CallUpdateAllianceNotes()))
                     .IfOk((cmd => {
                                     // On success the alliance city is reloaded, a confirmation is
                                     // shown and the form closes.
                                     using (UserEditGuard userEditGuard = AppModel.EditUserOrUseCurrent())
                                         userEditGuard.Alliance.City.LoadCity();
                                     AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                                     AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-allianceEffectsForm-onApply"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                                     OnBackClick();
                                   }))
                     .Execute();
    }

    /// <summary>
    /// Runs when applying fails: requests a fresh note for the target alliance, unblocks input when
    /// done and marks the form dirty on success so Refresh runs again with server data.
    /// </summary>
    private void CallUpdateAllianceNotes()
    {
      List<long> aids = new List<long>();
      aids.Add(CurrentState.AllianceId);
      Assets.Core.Model.Gameplay.Alliances.Notes.AllianceGetNotesCmd allianceGetNotesCmd = new Assets.Core.Model.Gameplay.Alliances.Notes.AllianceGetNotesCmd(aids, true);
      allianceGetNotesCmd.IfFinished((notesCmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)))
                         .IfOk((notesCmd => MarkAsDirty()))
                         .Execute();
    }
  }
}
