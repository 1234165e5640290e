using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.MovingUnits
{
	/// <summary>
	/// How far a moving unit has come: the share of the trip behind it and the time left, updated
	/// on each normalization tick until it arrives.
	/// </summary>
	public class UnitMoveProgressContext : RefreshableContext
	{
		public readonly FloatProperty Progress = new FloatProperty();
		public readonly StringProperty LeftTime = new StringProperty();

		private UserRef<Unit> _unitRef;

		public void Set(UserReadGuard user, Unit unit)
		{
			_unitRef = UserRef.Make(user, unit);
			MarkAsDirty();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.EnableOnNormalized(user);
		}

		protected override void Refresh(UserReadGuard user)
		{
			RefreshOnNormalized(user);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			var unit = _unitRef.IsNull ? null : _unitRef.Get(user);
			if (unit == null || unit.ArrivalTime == null)
			{
				Subscriber.DisableOnNormalized();
				return;
			}

			// The model gives 100 once the unit has arrived, so the share is clamped to one.
			Progress.Set(Math.Min(1f, Math.Max(0f, unit.ProgressNormalized ?? 0f)));
			var left = unit.LeftTime ?? TimeSpan.Zero;
			LeftTime.Set(left.TotalSeconds > 0 ? FormatHelper.GetDateTimeString(left, DateFormatModes.ThreeValues) : string.Empty);
		}
	}
}
