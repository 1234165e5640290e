namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	/// <summary>
	/// Property that carries no value of its own: each Set flips it, so every call notifies the
	/// bindings once.
	/// </summary>
	public class TriggerProperty : Property<bool>
	{
		public void Set()
		{
			Set(!Value);
		}
	}
}
