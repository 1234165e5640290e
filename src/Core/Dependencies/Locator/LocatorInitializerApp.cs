namespace Assets.Core.Dependencies.Locator
{
	/// <summary>
	/// Values are BuildSettings.ApplicationId values. Project, the default, stands for no particular
	/// application and goes with every level but App. Military has the number of its StyleType.
	/// </summary>
	public enum LocatorInitializerApp
	{
		Project = 0,
		Military = 3,
	}
}
