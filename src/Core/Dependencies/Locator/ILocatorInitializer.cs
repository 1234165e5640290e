namespace Assets.Core.Dependencies.Locator
{
	/// <summary>
	/// Registers an owner's implementations. Classes marked [LocatorInitializer] implement it and
	/// are created and run once by Locator's static constructor.
	/// </summary>
	public interface ILocatorInitializer
	{
		void Initialize(Locator locator);
	}
}
