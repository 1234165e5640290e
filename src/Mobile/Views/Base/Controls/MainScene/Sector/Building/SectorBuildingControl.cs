/*
 * Shows one building model out of several child objects, chosen by level, state and race through
 * parallel serialized lists indexed like GameObjects. Set is the single entry point: the other
 * setters fill in the stored values, and a state change raises OnBuildingStateChanged before the
 * model is chosen. The chosen object is activated, its IClickHandler is wired to raise Clicked,
 * and its IBuildingAnimationStateSetter receives the current state. Awake checks the list sizes,
 * hides every model and subscribes to the details loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Buttons;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings;
using UnityEngine;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Core.Views.Base.Common.Managing;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Sector.Building
{
  public class SectorBuildingControl : MonoBehaviour, IBuildingAnimationStateSetter
  {
    public UnityEngine.MonoBehaviour Details;
    public ModuleLoader DetailsLoader;
    /// <summary>
    /// Entry i of LevelStates, BrokenStates, RaceStates and AnyRaceStates describes GameObjects[i]:
    /// its minimum level, the state value it is for, its race, and whether it fits any race.
    /// </summary>
    [UnityEngine.SerializeField]
    protected List<int> LevelStates = new List<int>();
    [UnityEngine.SerializeField]
    protected List<int> BrokenStates = new List<int>();
    [UnityEngine.SerializeField]
    protected List<int> RaceStates = new List<int>();
    [UnityEngine.SerializeField]
    protected List<GameObject> GameObjects = new List<GameObject>();

    [UnityEngine.SerializeField]
    protected List<bool> AnyRaceStates = new List<bool>();

    public event Action Clicked;
    public event Action<SectorBuildingInfoContext.BuildingState> OnBuildingStateChanged;

    public bool IsBuildingActive
    {
      get { return this._currentGameObject != null && this._currentGameObject.activeSelf; }
    }

    public ISectorBuildingDetailsComponent DetailsComponent { get; set; }

    private GameObject _currentGameObject;
    protected IClickHandler _pressControl;
    private IBuildingAnimationStateSetter _animStateSetter;
    private SectorBuildingInfoContext.BuildingState _currentState;
    protected IDraggableCamera _currentDragCamera;

    private Race _currentRace;
    /// <summary>
    /// -1 marks that no level has been applied yet.
    /// </summary>
    private int _currentLevel = -1;


    public void SetLevel(int level)
    {
      this.Set(level, this._currentState, this._currentRace);
    }

    public void SetState(SectorBuildingInfoContext.BuildingState state)
    {
      this.Set(this._currentLevel, state, this._currentRace);
    }

    public void SetStateDeferred(SectorBuildingInfoContext.BuildingState state)
    {
      this.Set(this._currentLevel, state, this._currentRace);
    }

    public void Set(int level, SectorBuildingInfoContext.BuildingState state)
    {
      this.Set(level, state, Race.Human);
    }

    public void Set(int level, SectorBuildingInfoContext.BuildingState state, Race race)
    {
      // A state change sets the stored level to -1, so the lookup below runs again for any
      // requested level other than -1.
      if (this._currentState != state)
      {
        this._currentLevel = -1;
        this._currentState = state;

        if (this.OnBuildingStateChanged != null)
        {
          this.OnBuildingStateChanged(this._currentState);
        }
      }

      if (this._currentLevel != level || this._currentRace != race)
      {
        this._currentLevel = level;
        this._currentRace = race;

        GameObject currentObject = this.GetGameObject(level, state, race);
        // Switching objects hides the old one and unwires its click handler before the new one is
        // shown and initialised. If the same object is still the best match, only its animation
        // state is updated, deferred.
        if (this._currentGameObject != currentObject)
        {
          if (this._currentGameObject != null)
          {
            this._currentGameObject.SetActive(false);
          }

          this.ClearCurrentObject();

          this._currentGameObject = currentObject;
          if (this._currentGameObject != null)
          {
            this._currentGameObject.SetActive(true);
          }

          this.InitCurrentObject();
        }
        else
        {
          this.UpdateAnimState();
        }
      }
    }

    /// <summary>
    /// An entry qualifies when its level is at most the requested one, its state matches, and its
    /// race matches or any race is allowed. The qualifying entry with the highest level wins, and
    /// on ties the earlier index. Example: LevelStates [1, 3, 5] with matching state and race and
    /// level 4 picks index 1; level 0 matches nothing and returns null, so no model is shown.
    /// </summary>
    private GameObject GetGameObject(int level, SectorBuildingInfoContext.BuildingState state, Race race)
    {
      int bestLevel = -1;
      int bestIndex = -1;
      for (int i = 0; i < this.GameObjects.Count; ++i)
      {
        if (level < this.LevelStates[i] || (int) state != this.BrokenStates[i] || ((int) race != this.RaceStates[i] && !this.AnyRaceStates[i]))
        {
          continue;
        }

        if (bestLevel >= this.LevelStates[i])
        {
          continue;
        }

        bestLevel = this.LevelStates[i];
        bestIndex = i;
      }

      return bestIndex == -1 ? null : this.GameObjects[bestIndex];
    }

    /// <summary>
    /// Toggles every Animator and IAnimatorControl under this object, inactive children included,
    /// using pooled lists that are released after each pass.
    /// </summary>
    public void EnableAnimation(bool value)
    {
      var animators = ListPool<Animator>.Get();
      this.gameObject.GetComponentsInChildren(true, animators);
      foreach (var animator in animators)
      {
        animator.enabled = value;
      }

      ListPool<Animator>.Release(animators);

      var controls = ListPool<IAnimatorControl>.Get();
      this.gameObject.GetComponentsInChildren(true, controls);
      foreach (var control in controls)
      {
        control.EnabledAnimationControl = value;
      }

      ListPool<IAnimatorControl>.Release(controls);
    }

    protected void Awake()
    {
      // Every parallel list must be at least as long as GameObjects, since GetGameObject indexes
      // them all by the same i. Otherwise an error is logged and the rest of Awake is skipped.
      if (this.GameObjects.Count > this.LevelStates.Count ||
          this.GameObjects.Count > this.LevelStates.Count ||
          this.GameObjects.Count > this.BrokenStates.Count ||
          this.GameObjects.Count > this.RaceStates.Count ||
          this.GameObjects.Count > this.AnyRaceStates.Count)
      {
        Debug.LogError("Wrong data!");
        return;
      }

      for (int i = 0; i < this.GameObjects.Count; ++i)
      {
        this.GameObjects[i].SetActive(false);
      }

      this.Set(this._currentLevel, this._currentState, this._currentRace);

      // When no Details object is assigned but a loader is, the details component is taken from
      // the loaded module instead.
      if (!this.Details && this.DetailsLoader)
      {
        this.DetailsLoader.ModuleLoaded += DetailsLoaded;
      }
    }

    private void DetailsLoaded()
    {
      if (this.DetailsLoader.Instance)
      {
        this.DetailsComponent = this.DetailsLoader.Instance.GetComponent(typeof(ISectorBuildingDetailsComponent)) as ISectorBuildingDetailsComponent;
      }

      // Unsubscribing here makes the handler run for one load only.
      this.DetailsLoader.ModuleLoaded -= DetailsLoaded;
    }

    private void InvokeClick()
    {
      if (this.Clicked != null)
      {
        this.Clicked();
      }
    }

    private void ClearCurrentObject()
    {
      this._currentGameObject = null;

      if (this._pressControl != null)
      {
        this._pressControl.Clicked -= this.InvokeClick;
        this._pressControl = null;
      }
    }

    /// <summary>
    /// With force the state is applied at once through SetState; otherwise SetStateDeferred is
    /// used.
    /// </summary>
    protected void UpdateAnimState(bool force = false)
    {
      // The None state is never forwarded to the model.
      if (this._animStateSetter == null || this._currentState == SectorBuildingInfoContext.BuildingState.None)
      {
        return;
      }

      if (force)
      {
        this._animStateSetter.SetState(this._currentState);
      }
      else
      {
        this._animStateSetter.SetStateDeferred(this._currentState);
      }
    }

    protected virtual void InitCurrentObject()
    {
      if (this._currentGameObject == null)
      {
        return;
      }

      this._pressControl = this._currentGameObject.GetComponent(typeof(IClickHandler)) as IClickHandler;
      if (this._pressControl != null)
      {
        this._pressControl.Clicked += this.InvokeClick;
      }

      // The new object's animation setter gets the state immediately rather than deferred.
      this._animStateSetter = this._currentGameObject.GetComponent(typeof(IBuildingAnimationStateSetter)) as IBuildingAnimationStateSetter;
      this.UpdateAnimState(true);
    }
  }
}
