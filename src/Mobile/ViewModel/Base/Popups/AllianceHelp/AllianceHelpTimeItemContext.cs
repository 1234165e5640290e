/*
 * One selectable duration row. Set copies its index and callback, formats the hours as a
 * single-unit time string, and applies the initial selection without notifying. A click selects
 * the row and reports its index to the callback only when the selection actually changed. So
 * clicking a row that is already selected does nothing.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Popups.AllianceHelp
{
	public class AllianceHelpTimeItemContext : SimpleContext, ISettableContext<AllianceHelpTimeItemContext.State>
	{
		#region Private types
		
		public class State
		{
			public double Hours;
			public bool Selected;
			public Action<int> SelectAction;
			public int Index;
		}

		#endregion

		#region Private fields

		private Action<int> _selectAction;

		public readonly StringProperty Time = new StringProperty();

		public readonly BoolProperty Selected = new BoolProperty();

		#endregion

		#region Public properties

		public int Index { get; private set; }

		#endregion

		#region Public methods
		
		public void Set(State state)
		{
			if (state == null)
				return;

			Index = state.Index;
			_selectAction = state.SelectAction;
			Time.Set(GetTimeString(state.Hours));
			// notify is false so building the list never calls back into the parent.
			TrySelect(state.Selected, false);
		}

		private static string GetTimeString(double hours)
		{
			return TimeSpan.FromHours(hours).GetDateTimeString(DateFormatModes.Single, false, false, false, false);
		}

		#endregion
		#region Commads

		public void OnClick()
		{
			TrySelect(true, true);
		}

		#endregion
		#region Private methods

		private void TrySelect(bool value, bool notify)
		{
			// When Set returns false nothing more happens, which keeps a repeated click from
			// notifying twice.
			if (!Selected.Set(value))
				return;

			if (notify && _selectAction != null)
			{
				_selectAction(Index);
			}
		}
		#endregion
	}
}
