namespace Assets.Core.Dependencies.Locator
{
	/// <summary>
	/// Initializers run in ascending order, so a higher level overrides what a lower one registered
	/// for the same interface: the core, then the shared (department) code, then one application.
	/// </summary>
	public enum LocatorInitializerLevel
	{
		Core = 0,
		Department = 1,
		App = 2,
	}
}
