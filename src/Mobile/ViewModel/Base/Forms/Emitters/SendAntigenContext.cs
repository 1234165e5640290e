/*
 * Builds the form for sending antigen from the form's own tower location to another tower the
 * alliance occupies. Refresh lists each other occupied tower that has cached tower data,
 * auto-selects the first one when the alliance holds the antigen permission, and sets limits from
 * the location's stock and level. Selecting an item calls SliderValueChanged directly, and the
 * input and slider handlers keep the two values in step; that method works out how much antigen
 * arrives after the transfer penalty. Those two handlers are attached only between OnEnabled and
 * OnDisabled.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers.Commands;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Model.Gameplay.Alliances.Data;

namespace Assets.Mobile.ViewModel.Base.Forms.Emitters
{
  using Core = Assets.Core.ViewModel.Common.Contextes.Core;

  public class SendAntigenContext : FormContext<SendAntigenContext.State>
  {
    #region State

    public class State
    {
      /// <summary>
      /// Location the form was opened for; it is the source of every transfer and its stock becomes
      /// MaxQuantity.
      /// </summary>
      public UserRef<Location> LocationRef;

      public State()
      {
      }
    }

    #endregion
    #region Initialize

    /// <summary>
    /// Rebuilt on every Refresh; each item's OnItemClick is routed to SelectedEmitterChanged.
    /// </summary>
    public readonly Core.Collection<SmallEmittersListItemContext> Emitters = new Core.Collection<SmallEmittersListItemContext>();

    // Header Context
    public readonly Core.StringProperty TargetName = new Core.StringProperty();
    
    // Body Context
    public readonly Core.IntProperty MinQuantity = new Core.IntProperty();
    public readonly Core.IntProperty MaxQuantity = new Core.IntProperty();
    public readonly Core.IntProperty EmitterCapacity = new Core.IntProperty();
    /// <summary>
    /// The input is copied into the slider, and the slider writes its rounded value back into the
    /// input.
    /// </summary>
    public readonly Core.IntProperty InputSelectorValue = new Core.IntProperty();
    public readonly Core.DoubleProperty SliderSelectorValue = new Core.DoubleProperty();
    /// <summary>
    /// Slider amount minus the transfer penalty, truncated to int; EnableSend is true only while it
    /// is above zero.
    /// </summary>
    public readonly Core.IntProperty TotalAntigen = new Core.IntProperty();
    public readonly Core.BoolProperty EnableSend = new Core.BoolProperty();
    public readonly Core.BoolProperty HasPermissions = new Core.BoolProperty();

    protected override void Initialize(UserReadGuard user)
    {
      TitleText.SetLocalizedValue("forms-sendAntigen-title");
    }

    protected override void OnEnabled()
    {
      InputSelectorValue.OnChange += InputValueChanged;
      SliderSelectorValue.OnChange += SliderValueChanged;
    }

    protected override void OnDisabled()
    {
      InputSelectorValue.OnChange -= InputValueChanged;
      SliderSelectorValue.OnChange -= SliderValueChanged;
    }

    protected override void Refresh(UserReadGuard user)
    {
      var destLoc = CurrentState.LocationRef.Get(user);
      
      var towerIds = user.Alliance.Towers.OccupiedTowerIds;

      var hasPermission = user.Alliance.Permissions.HasPermission(AlliancePermissionType.Antigen);

      if (towerIds == null || towerIds.Count == 0)
      {
        Emitters.Set(null);
      }
      else
      {
        // Keeps ids other than this form's location that match a cached location with tower data,
        // so the Find below locates a location for every kept id.
        Emitters.Set(towerIds
          .Where(l => destLoc.Id != l && user.Locations.CachedLocations
            .Any(location => location.Id == l && location.GameData.TowerData != null))
          .Select(id =>
          {
            var item = new SmallEmittersListItemContext();
            item.Set(user, CurrentState.LocationRef,
              new UserRef<Location>(user, user.Locations.CachedLocations.Find(location => location.Id == id)));
            item.OnItemClick += SelectedEmitterChanged;

            return item;
          }));
      }

      if (Emitters.Count > 0)
      {
        // Auto-selection needs the antigen permission; without it an item is selected only when it
        // is clicked.
        if (hasPermission)
        {
          SelectedEmitterChanged(Emitters.First<SmallEmittersListItemContext>());
        }
      }
      
      MaxQuantity.Set((int)destLoc.GameData.TowerData.Antigen);
      EnableSend.Set((int)TotalAntigen > 0);
      // A stock of 0 gives minimum 0 and any positive stock gives minimum 1; the input starts at
      // the full stock, so 12 antigen sets input 12 and minimum 1.
      MinQuantity.Set((int)MaxQuantity > 0 ? 1 : 0);
      InputSelectorValue.Set((int)MaxQuantity > 0 ? (int)MaxQuantity : 0);

      // AntigenLimitByLevel is indexed by level minus one: level 3 in a five-entry table reads
      // entry 2, and a level past the end of the table gives capacity 0.
      if (destLoc.GameData.TowerData.Level <= StaticData.Current.TowerData.AntigenLimitByLevel.Length)
        EmitterCapacity.Set((int)StaticData.Current.TowerData.AntigenLimitByLevel[destLoc.GameData.TowerData.Level - 1]);
      else
        EmitterCapacity.Set(0);

      HasPermissions.Set(hasPermission);
    }

    #endregion

    /// <summary>
    /// Does nothing until an emitter is selected and warns when the location holds no antigen;
    /// otherwise it sends the typed amount to the selected tower and marks the form dirty on
    /// success.
    /// </summary>
    public void OnSend()
    {
      if (_selected == null)
        return;

      if ((int) MaxQuantity <= 0)
      {
        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-emitterInfo-noAntigen"), DialogResult.Ok,
          true, null, null, null, false, ButtonColor.Red);

        return;
      }
      
      var cmd = new SendAntigenCmd(CurrentState.LocationRef, _selected.Id, InputSelectorValue.Value);
      cmd.IfOk((IGameCmd c) =>
      {
        MarkAsDirty();
      }).Execute();
    }

    public void IncreaseSelectedQuantity()
    {
      // The slider is rounded first, so 4.6 counts as 5; at or above MaxQuantity nothing changes,
      // otherwise it moves to the next whole number.
      var value = Math.Round(SliderSelectorValue.Value);

      if (value >= MaxQuantity.Value)
        return;

      SliderSelectorValue.Set(value += 1);
    }

    public void DecreaseSelectedQuantity()
    {
      var value = (int) Math.Round(SliderSelectorValue.Value);
      // Stops at MinQuantity, and also when the stock is 0 or 1, where there is no range to step
      // down through.
      if (value <= MinQuantity || (int)MaxQuantity == 0 || (int)MaxQuantity == 1)
        return;
      SliderSelectorValue.Set(value -= 1);
    }

    private void InputValueChanged()
    {
      SliderSelectorValue.Set(InputSelectorValue);
    }

    private void SliderValueChanged()
    {
      // With no selected emitter there is no destination to price, so the amount, the total and
      // the send button are reset.
      if (_selected == null)
      {
        InputSelectorValue.Set(0);
        EnableSend.Set(false);
        TotalAntigen.Set(0);
        return;
      }

      var value = (int) Math.Round(SliderSelectorValue.Value);

      InputSelectorValue.Set(value);

      using (var user = AppModel.ReadUserOrUseCurrent())
      {
        var destination = _selected.LocationRef.Get(user);
        var source = CurrentState.LocationRef.Get(user);

        var distance = source.GameData.MapPos.GetDistance(destination.GameData.MapPos);

        var sourceLevel = source.GameData.TowerData.Level;
        var destLevel = destination.GameData.TowerData.Level;

        // The penalty depends on the amount, the map distance and both tower levels; sending 10
        // with a penalty of 3 sets TotalAntigen to 7.
        var penalty = user.Locations.GetAntigenTransferPenalty(value, distance, sourceLevel, destLevel);

        TotalAntigen.Set((int) (value - penalty));
      }

      EnableSend.Set((int) TotalAntigen > 0);
    }

    private void SelectedEmitterChanged(SmallEmittersListItemContext emitter)
    {
      // Only one item is flagged at a time: the previous flag is cleared before the new one is
      // set, and then the total is recomputed for the new destination.
      if (_selected != null)
        _selected.Selected.Set(false);

      _selected = emitter;
      _selected.Selected.Set(true);
      
      TargetName.Set(_selected.Name);

      SliderValueChanged();
    }

    protected override void EnableChildren() {}
    protected override void DisableChildren() {}

    private SmallEmittersListItemContext _selected;
  }

  public class SmallEmittersListItemContext : SimpleContext
  {
    public UserRef<Location> LocationRef { get; private set; }
    public long Id { get; private set; }
    public Action<SmallEmittersListItemContext> OnItemClick;

    public readonly Core.StringProperty Name = new Core.StringProperty();
    public readonly Core.StringProperty EmitterName = new Core.StringProperty();
    public readonly Core.IntProperty CurrentLevel = new Core.IntProperty();
    public readonly Core.IntProperty MaxLevel = new Core.IntProperty();
    public readonly Core.StringProperty Range = new Core.StringProperty();
    public readonly Core.FloatProperty RangeValue = new Core.FloatProperty();
    public readonly Core.StringProperty Loses = new Core.StringProperty();
    public readonly Core.IntProperty LosesValue = new Core.IntProperty();
    public readonly Core.BoolProperty Selected = new Core.BoolProperty();

    public void Set(UserReadGuard user, UserRef<Location> sourceLocRef, UserRef<Location> destLocRef)
    {
      LocationRef = destLocRef;
      Location destination = destLocRef.Get(user);
      Location source = sourceLocRef.Get(user);

      Id = destination.Id;

      var distance = source.GameData.MapPos.GetDistance(destination.GameData.MapPos);
      // The rate is scaled to a percentage and later truncated, so a rate of 0.157 shows as 15.
      var rate = user.Locations.GetAntigenTransferPenaltyRate(distance, source.GameData.TowerData.Level,
        destination.GameData.TowerData.Level) * 100;


      EmitterName.Set(destination.GameData.Name);
      CurrentLevel.Set(destination.GameData.TowerData.Level);
      MaxLevel.Set(StaticData.Current.TowerData.MaximumTowerLevel);

      Name.SetFormat("{0} ({1})", destination.GameData.Name, Localizer.Instance.Localize("forms-techInfo-level", destination.GameData.TowerData.Level, StaticData.Current.TowerData.MaximumTowerLevel));
      RangeValue.Set((float)Math.Round(distance, 2));
      Range.SetLocalizedValue("forms-radar-rangeValue", Math.Round(distance, 2));
      LosesValue.Set((int)rate);
      Loses.SetLocalizedValue("forms-global-variableWithPercentage", (int) rate);
    }

    public void OnClick()
    {
      if (OnItemClick != null)
        OnItemClick(this);
    }
  }
}
