/*
 * Exposes read-only views of the user's alliance city from two sources: the alliance game data
 * (city id, resources, permissions, downgrades) and the city Location (level, name, position,
 * upgrade times, units, tournament data). The constructor stores the user data and registers a
 * nested technology wrapper. Initialize stores the alliance data, and Clear drops it and the city
 * location; both raise OnChanged. AllianceCity and CityUserTroopsStats are not assigned in this
 * class, so derived types must supply them. Almost every getter is gated on HasAllianceCity and
 * returns 0, null or an empty collection otherwise.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;
using System;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Alliances.Cities {
  public abstract class AllianceCityWrapperReadonly : BaseAllianceWrapper {

    protected UserWrapper User;

    protected Location AllianceCity;
    protected AllianceGameData Alliance;
    protected UserAllianceData UserAllianceData;
    /// <summary>
    /// May be null; UserTroopsStats substitutes an empty dictionary in that case.
    /// </summary>
    protected Dictionary<long, AllianceUserTroopsStats> CityUserTroopsStats;

    public AllianceObjBuyable Buyable = new AllianceObjBuyable();
    public readonly UserEvent OnChanged = new UserEvent("AllianceCity.OnChanged");

    protected AllianceCityWrapperReadonly(User user, UserWrapper userWrapper) {
      User = userWrapper;
      UserAllianceData = UpdatableUtils.MustBeUpdatable(user.GameData.AllianceData);

      var technology = new AllianceCityTechnologyWrapper(user, userWrapper);
      Technology = technology;

      AddNested(technology);
    }

    public AllianceCityTechnologyWrapperReadonly Technology { get; private set; }

    protected override void Initialize(Alliances.Data.Alliance alliance) {
      base.Initialize(alliance);

      Alliance = UpdatableUtils.MustBeUpdatable(alliance.GameData);

      // Raised after Alliance is assigned, so listeners read the new data.
      OnChanged.Enqueue();
    }

    protected override void Clear() {
      base.Clear();

      Alliance = null;

      // Only a loaded city triggers cleanup and OnChanged, so clearing without a city raises no
      // event.
      if (AllianceCity != null) {
        // The id is captured before the field is nulled because FinalizeLocation needs it
        // afterwards.
        var id = AllianceCity.Id;
        AllianceCity = null;

        AppModel.LocationNotes.FinalizeLocation(id);

        OnChanged.Enqueue();
      }
    }

    /// <summary>
    /// All four conditions must hold. Short-circuiting means HasAlliance has already guaranteed
    /// that Alliance is non-null before AllianceCityData is read.
    /// </summary>
    public bool HasAllianceCity => HasAlliance && Alliance.AllianceCityData?.AllianceCityId != null
                                   && AllianceCity != null && AllianceCity.IsAllianceCity;

    /// <summary>
    /// Read from alliance data only, so it can be non-null while HasAllianceCity is false, for
    /// example before the location is loaded.
    /// </summary>
    public long? Id => Alliance?.AllianceCityData?.AllianceCityId;
    public long Revision => !HasAllianceCity ? 0 : AllianceCity.GameData.Revision;

    public string Name => !HasAllianceCity ? null : AllianceCity.GameData.Name;
    public int Level => !HasAllianceCity ? 0 : AllianceCity.GameData.AllianceCityData.Level;

    public int HighestLevel => !HasAllianceCity ? 0 : AllianceCity.GameData.AllianceCityData.HighestLevel;

    public MapPos MapPos => !HasAllianceCity ? null : AllianceCity.GameData.MapPos;
    public DateTime? TimeCreated => HasAllianceCity ? AllianceCity.GameData.AllianceCityData.TimeCreated : (DateTime?)null;
    public DateTime? LastTeleportationTime => HasAllianceCity
        ? AllianceCity.GameData.AllianceCityData.LastTeleportationTime
        : null;

    /// <summary>
    /// With a city, returns the list held in the location data itself, so changes to it reach that
    /// data; without one, returns a fresh empty list.
    /// </summary>
    public List<Unit> GetUnits() {
      return !HasAllianceCity
          ? new List<Unit>()
          : AllianceCity.GameData.WorldData.Units;
    }

    public AllianceResources Resources {
      get {
        double techPoints = 0;
        double cash = 0;

        // A city whose resources are null reports zero cash and zero tech points; a new object is
        // built on every read.
        if (HasAllianceCity && Alliance.AllianceCityData.Resources != null) {
          techPoints = Alliance.AllianceCityData.Resources.TechPoints;
          cash = Alliance.AllianceCityData.Resources.Cash;
        }

        return new AllianceResources(cash, techPoints);
      }
    }

    public AllianceResourcesHistory ResourcesHistory {
      get {
        return !HasAllianceCity
            ? new AllianceResourcesHistory()
            : Alliance.AllianceCityData.ResourcesHistory;
      }
    }

    public Dictionary<long, AllianceUserTroopsStats> UserTroopsStats {
      get {
        // The empty fallback is new on each call, so anything added to it is not kept.
        return CityUserTroopsStats ?? new Dictionary<long, AllianceUserTroopsStats>();
      }
    }

    /// <summary>
    /// Проверяет есть ли текущий апгрейд
    /// </summary>
    public bool IsAllianceCityUpgrading
    {
      get
      {
        // Needs the alliance-side upgrading flag plus both times from the location; any one
        // missing means not upgrading.
        return HasAllianceCity &&
               Alliance.AllianceCityData.AllianceCityUpgrading &&
               UpgradeStartTime.HasValue &&
               UpgradeFinishTime.HasValue;
      }
    }

    /// <summary>
    /// Прогресс апгрейда города
    /// </summary>
    public double Progress
    {
      get
      {
        // Elapsed fraction of the upgrade window. Start 10:00, finish 11:00, now 10:15: left 2700
        // s, full 3600 s, (3600-2700)/3600 = 0.25. The result is not clamped, so it falls below 0
        // before the start and exceeds 1 after the finish.
        if (!UpgradeStartTime.HasValue || !UpgradeFinishTime.HasValue) return 0;
        var left = UpgradeFinishTime.Value - User.Normalization.Time;
        var full = UpgradeFinishTime.Value - UpgradeStartTime.Value;
        return (full.TotalSeconds - left.TotalSeconds) / full.TotalSeconds;
      }
    }

    public DateTime? UpgradeStartTime => HasAllianceCity
        ? AllianceCity.GameData.AllianceCityData.UpgradeStartTime
        : null;

    public DateTime? UpgradeFinishTime =>
        HasAllianceCity
            ? AllianceCity.GameData.AllianceCityData.UpgradeFinishTime
            : null;

    public DateTime? LastDowngradeTime => HasAllianceCity
        ? AllianceCity.GameData.AllianceCityData.LastDowngradeTime
        : null;

    /// <summary>
    /// Returns a copy, so callers cannot change the alliance data through it.
    /// </summary>
    public Dictionary<int, int> EnemyDowngrades => HasAllianceCity && Alliance.AllianceCityData.EnemyDowngrades != null
        ? new Dictionary<int, int>(Alliance.AllianceCityData.EnemyDowngrades)
        : new Dictionary<int, int>();


    public bool HasPermission(CityPermissions permissions) {
      if (!HasAllianceCity) return false;

      // Every requested flag must be set. Asking for A|B when the mask holds only A gives false.
      return (Alliance.AllianceCityData.Permissions & permissions) == permissions;
    }

    /// <summary>
    /// Permissions for Alliance from City!
    /// </summary>
    public bool HasCityPermissions() {
      if (!HasAllianceCity) return false;

      // The alliance leader passes without any rank lookup.
      if (User.Alliance.IsAllianceLead) return true;

      // An alliance-specific rank table takes precedence over the static default table.
      var cityRanksPermissions = Alliance.PermissionData == null
          ? StaticData.Current.AllianceData.PermissionByRank
          : Alliance.PermissionData.PermissionByRank;

      if (cityRanksPermissions == null) return false;

      var rankId = User.Alliance.UserRankId;
      if (rankId == null) return false;

      int rank;
      // A rank with no entry in the table has no permission.
      if (!cityRanksPermissions.TryGetValue((int)rankId, out rank)) return false;

      // Only the AllianceCity bit of the rank's mask is checked.
      return (rank & ((int)AlliancePermissionType.AllianceCity)) > 0;
    }

    /// <summary>
    /// False when TournamentFlags is null. Reading TournamentFlags also prunes the stored flags.
    /// </summary>
    public bool IsAllianceFlagInCity => TournamentFlags?.FirstOrDefault(
          flag => flag.OwnerAllianceId == User.Alliance.Id) != null;

    public List<AllianceCityFlagLocation> TournamentFlagsLocations {
      get {
        if (!HasAllianceCity || AllianceCity.GameData.AllianceCityData == null
            || AllianceCity.GameData.AllianceCityData.TournamentData == null) {
          return null;
        }

        var activeTournamentId = User.Alliance.Tactics.GetActiveTournamentPrototypeId();
        // RemoveAll edits the stored list, so reading this property permanently drops entries from
        // other tournaments. With no active tournament it empties the list.
        AllianceCity.GameData.AllianceCityData.TournamentData.TournamentFlagsLocations.RemoveAll(
            fl => fl.TournamentId != activeTournamentId || activeTournamentId == null);

        return AllianceCity.GameData.AllianceCityData.TournamentData.TournamentFlagsLocations;
      }
    }

    public List<AllianceCityFlag> TournamentFlags {
      get {
        if (!HasAllianceCity || AllianceCity.GameData.AllianceCityData == null
            || AllianceCity.GameData.AllianceCityData.TournamentData == null) {
          return null;
        }

        var activeTournamentId = User.Alliance.Tactics.GetActiveTournamentPrototypeId();
        // The same pruning as TournamentFlagsLocations, applied to the flag list.
        AllianceCity.GameData.AllianceCityData.TournamentData.TournamentFlags.RemoveAll(
            f => f.TournamentId != activeTournamentId || activeTournamentId == null);

        return AllianceCity.GameData.AllianceCityData.TournamentData.TournamentFlags;
      }
    }

    public int GetCityInfluenceBonus() {
      if (!HasAllianceCity) {
        return 0;
      }

      // A level with no static entry yields no bonus.
      var cityLevelInfo = StaticData.Current.AllianceCityData.GetCityLevelInfo(Level);

      if (cityLevelInfo == null) {
        return 0;
      }
      
      return cityLevelInfo.StaticInfluenceBonus;
    }

    /// <summary>
    /// Alliance is set only by Initialize and nulled by Clear, so this is false outside that
    /// window.
    /// </summary>
    protected bool HasAlliance => UserAllianceData != null && UserAllianceData.AllianceId != null
                                  && Alliance != null;

  }
}
