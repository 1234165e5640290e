/*
 * Drives a takeoff and landing Animator from two bound properties: a bool for whether the quest is
 * in progress and a double for the time left. Entering progress cross-fades to the takeoff clip,
 * and leaving it rebinds the animator. Once the time left drops to the landing clip's length, the
 * landing clip plays from a matching offset. A subscription to the scene's sector-active changes
 * jumps the takeoff clip to its end while the quest runs.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Animations;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Bindings
{
	public class SectorQuestAnimation : Assets.Core.Views.Base.Common.Bindings.Core.Binding
	{
		private const string StartAnim = "DH_takeoff";
		private const string EndAnim = "DH_landing";

		public BindingPath InProgress;

		public Animator Animator;

		private Property<double> _leftTime;
		private Property<bool> _inProgress;
		private float _endAnimTime;

		protected override void OnAwake()
		{
			base.OnAwake();
			AppViewModel<MainSceneManager>.Impl.Context.SectorActive.OnChange += OnSectorActiveChange;
		}

		private void OnSectorActiveChange()
		{
			// Unity's overloaded == makes a destroyed component equal null, so the handler
			// unsubscribes itself from the long-lived scene context.
			if (this == null)
			{
				AppViewModel<MainSceneManager>.Impl.Context.SectorActive.OnChange -= OnSectorActiveChange;
				return;
			}

			if (_inProgress != null && _inProgress.Value)
				Animator.Play(StartAnim, -1, 1f);
		}

		protected override void RegisterPaths()
		{
			base.RegisterPaths();
			RegisterPath(ref InProgress);
		}

		protected override void Bind()
		{
			_leftTime = this.FindProperty<double>(Path);
			if (_leftTime != null)
				_leftTime.OnChange += OnLeftTimeChanged;
			_inProgress = this.FindProperty<bool>(InProgress);
			if (_inProgress != null)
				_inProgress.OnChange += OnProgressChanged;

			Init();
		}

		private void Init()
		{
			_endAnimTime = AnimationHelper.GetAnimationCliplength(Animator, EndAnim);

			if (_leftTime == null || _inProgress == null)
				return;

			OnSectorActiveChange();
		}

		private void OnLeftTimeChanged()
		{
			if (!_inProgress.Value || _leftTime.Value > _endAnimTime || AnimationHelper.IsCurrent(Animator, EndAnim))
				return;

			// With a 2 s landing clip and 0.5 s left, playback starts at normalized time 1 − 0.25
			// = 0.75.
			Animator.Play(EndAnim, -1, 1f - (float)_leftTime.Value / _endAnimTime);
		}

		private void OnProgressChanged()
		{
			if (_inProgress.Value)
			{
				if (!AnimationHelper.IsCurrent(Animator, StartAnim))
					Animator.CrossFade(StartAnim, 0.1f);
			}
			else
				Animator.Rebind();
		}
	}
}
