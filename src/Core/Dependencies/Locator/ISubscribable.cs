namespace Assets.Core.Dependencies.Locator
{
	/// <summary>
	/// A registered implementation that Locator creates at its initialization, instead of on first
	/// Get, and subscribes at once.
	/// </summary>
	public interface ISubscribable
	{
		void Subscribe();
	}
}
