namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Form context opened with a state of type TState; the form sets it before enabling the
	/// context.
	/// </summary>
	public class FormContext<TState> : FormContext, IFormContextWithState where TState : class, new()
	{
		public TState CurrentState { get; set; }

		object IFormContextWithState.RawState
		{
			get { return CurrentState; }
			set
			{
				CurrentState = (TState) value;
				OnStateChanged();
			}
		}

		/// <summary>
		/// Runs each time the form is given a state, null included.
		/// </summary>
		protected virtual void OnStateChanged()
		{
		}

		/// <summary>
		/// A form opened without a state gets a new default one.
		/// </summary>
		protected void CheckEmptyState()
		{
			if (CurrentState == null)
				CurrentState = new TState();
		}
	}
}
