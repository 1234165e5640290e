/*
 * Controls one troop unit in a battle scene: it mirrors a SubBattleController.AnimationState into
 * the Animator's "State" integer, moves the unit toward MoveTarget with a TweenPosition on its
 * parent, and reports finished actions through OnActionEvent. Setting Run starts MoveUnit, which
 * waits for the Idle animation, then tweens at Speed while a coroutine keeps the parent facing the
 * enemies' average position; the tween's finish calls OnAction, which returns the unit to Idle
 * unless it is dead. Count setters push numbers to the attached BattleUnitUiController, and the
 * slow-motion hooks roll chances before calling EffectsController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Troops;
using static Assets.Mobile.ViewModel.Base.Controls.BattleContext;
using Assets.Mobile.Views.NGUI.Extensions.Animations.Tweeners;
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.Battleground
{
	public class BattleUnitAnimationController : MonoBehaviour
	{
		public const string StatePropertyName = "State";
		private const string IdleStateName = "Idle";
		[HideInInspector]
		public Animator Animator;
		/// <summary>
		/// Changed only by SetState and MoveUnit; SetState ignores a repeat of the current value.
		/// </summary>
		public SubBattleController.AnimationState State { get; private set; }
		public float Speed = 1f;
		public float FrontRange = 0.5f;
		public TweenPosition PositionTweener;
		public Vector3 MoveTarget;
		[HideInInspector]
		public List<BattleUnitAnimationController> Enemies; 

		public BattleUnitUiController Ui;

		/// <summary>
		/// Raised by OnAction with the state the unit held before it was set back to Idle.
		/// </summary>
		public event Action<BattleUnitAnimationController, SubBattleController.AnimationState> OnActionEvent;

		/// <summary>
		/// Chances are compared with UnityEngine.Random.value in DoSlowMotion, so 1 always
		/// triggers; simple slow motion also requires EnableSimpleSlowMotion.
		/// </summary>
		public float SlowMotionChance = 0.15f;
		public float FatalitySlowMotionChance = 1f;
		public bool EnableSimpleSlowMotion;

		[HideInInspector]
		public BattleUnitConfig Config;

		public long CurrentCount
		{
			get { return _currentCount; }
			set
			{
				_currentCount = value;
				SetUiData();
			}
		}

		public long InitCount
		{
			get { return _initCount; }
			set
			{
				_initCount = value;
				SetUiData();
			}
		}

		public long DeadCount
		{
			get { return _deadCount; }
			set
			{
				_deadCount = value;
				SetUiData();
			}
		}

		private long _currentCount;
		private long _initCount;
		private long _deadCount;

		/// <summary>
		/// Start also calls this, so Animator and PositionTweener are fetched at runtime, the
		/// tweener from the parent object that gets moved and turned.
		/// </summary>
		protected void Reset()
		{
			Animator = GetComponent<Animator>();
			if (transform.parent != null)
			{
				PositionTweener = transform.parent.GetComponent<TweenPosition>();
			}
		}

		protected void Start()
		{
			Reset();
		}

		public void ResetUi(bool isRight)
		{
			if (Ui)
			{
				// Detached so the bars do not turn with the unit; OnDestroy removes it because it
				// no longer goes down with the unit's hierarchy.
				Ui.transform.parent = null;
				Ui.transform.eulerAngles = Vector3.zero;
				// Config.Id is read as a TroopsTypeId to choose the mutant and red icons.
				var troopsTypeId = (TroopsTypeId)Config.Id;
				Ui.SetStaticParams(
					troopsTypeId.IsMutant(),
					troopsTypeId.IsRed(),
					isRight);
			}
		}

		public void OnDestroy()
		{
			if (Ui)
			{
				DestroyImmediate(Ui.gameObject);
			}
		}

		public void SetState(SubBattleController.AnimationState state)
		{
			if (State == state)
			{
				return;
			}
			// The previous move and facing loop are stopped first, so a new state interrupts a run
			// in progress.
			PositionTweener.Stop();

			if (_lookAtEnemies != null)
			{
				StopCoroutine(_lookAtEnemies);
			}

			State = state;

			if (Animator)
			{
				Animator.SetInteger(StatePropertyName, (int)state);
			}

            // Run only starts MoveUnit here; MoveUnit sets Run again once the Idle animation is
            // playing.
            if (state == SubBattleController.AnimationState.Run)
            {
                StartCoroutine(MoveUnit());
            }
		}

		public IEnumerator MoveUnit()
		{
			if (!PositionTweener)
			{
				yield break;
			}

			// Polls once per frame until layer 0 is in the Idle state before the move begins.
			while (!Animator.GetCurrentAnimatorStateInfo(0).IsName(IdleStateName))
			{
				yield return null;
			}
			PositionTweener.transform.LookAt(MoveTarget);
			Animator.SetInteger(StatePropertyName, (int)SubBattleController.AnimationState.Run);
			State = SubBattleController.AnimationState.Run;
			PositionTweener.worldSpace = true;
			PositionTweener.from = PositionTweener.transform.position;
			PositionTweener.to = MoveTarget;
			// Keeping the current height means the unit moves only across the ground plane toward
			// the target.
			PositionTweener.to.y = PositionTweener.transform.position.y;
			PositionTweener.SetOnFinished(OnAction);
			PositionTweener.ResetOnEnable = true;
			PositionTweener.enabled = true;
			// Duration is distance over Speed; for example a target 3 units away with Speed 1.5
			// takes 2 seconds.
			PositionTweener.duration = (PositionTweener.transform.position - MoveTarget).magnitude / Speed;
			// The handle is kept so SetState and OnAction can stop the facing loop.
			_lookAtEnemies = StartCoroutine(LookAtEnemiesCoroutine());
		}

		private IEnumerator LookAtEnemiesCoroutine()
		{
			while (true)
			{
				LookAtEnemies();
				yield return null;
			}
		}

		public void LookAtEnemies()
		{
			// Faces the average x and z of all enemies at height 0; with no enemies the point is
			// the world origin.
			var enemyPosition = new Vector3(
				Enemies.Count <= 0 ? 0 : Enemies.Average(o => o.transform.position.x),
				0f,
				Enemies.Count <= 0 ? 0 : Enemies.Average(o => o.transform.position.z));
			transform.parent.LookAt(enemyPosition);

		}

		public void DoSlowMotion(float timeScale, float chance)
		{
			var roll = UnityEngine.Random.value;
			if (roll <= chance)
			{
				if (EffectsController.Instance)
				{
					// A near-zero scale calls the parameterless EnableSlowMotion instead of
					// passing the value.
					if (timeScale < 0.000001f)
					{
						EffectsController.Instance.EnableSlowMotion();
					}
					else
					{
						EffectsController.Instance.EnableSlowMotion(timeScale);
					}
				}
			}
		}

		public void SetUiData()
		{
			if (Ui)
			{
				Ui.SetParams(_currentCount, _initCount);
			}
		}

		private Coroutine _lookAtEnemies;

		public void OnAction()
		{

			if (_lookAtEnemies != null)
			{
				StopCoroutine(_lookAtEnemies);
			}

			// Captured before SetState can change it to Idle, so listeners learn which action
			// finished.
			var state = State;

			// A dead unit stays in Death rather than returning to Idle.
			if (State != SubBattleController.AnimationState.Death)
			{
				SetState(SubBattleController.AnimationState.Idle);
			}

			if (OnActionEvent != null)
			{
				OnActionEvent(this, state);
			}
		}

		public void OnSlowMotion(float timeScale)
		{
			if (EnableSimpleSlowMotion)
			{
				DoSlowMotion(timeScale, SlowMotionChance);
			}
		}


		public void OnFatalitySlowMotion(float timeScale)
		{
			DoSlowMotion(timeScale, FatalitySlowMotionChance);
		}

		public void OnNormalMotion()
		{
			if (EffectsController.Instance)
			{
				EffectsController.Instance.DisableSlowMotion();
			}
		}
	}
}
