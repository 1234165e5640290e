/*
 * Switches a hero's Animator between idle, win and fail poses by writing the enum's integer value
 * into its "State" parameter.
 */
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.Battleground
{
	public class BattleHeroAnimationController : MonoBehaviour
	{
		public enum AnimationState
		{
			Idle,
			Win,
			Fail
		}

		private const string StatePropertyName = "State";
		[HideInInspector]
		public Animator Animator;

		public void SetState(AnimationState state)
		{
			// Start only fills Animator when it is unset, so calling it here lets SetState work
			// before Unity has run Start.
			Start();

			if (Animator)
			{
				Animator.SetInteger(StatePropertyName, (int)state);
			}
		}

		protected void Start()
		{
			if (!Animator)
			{
				Animator = GetComponent<Animator>();
			}
		}

		protected void OnAction()
		{
			SetState(AnimationState.Idle);
		}
	}
}
