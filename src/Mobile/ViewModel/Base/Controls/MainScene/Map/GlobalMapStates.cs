namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
	/// <summary>
	/// Values of BaseGlobalMapContext.GlobalMapMode: the normal map is 0 and the towers map 1.
	/// BunkerMap, the map opened from the bunker, takes the next value.
	/// </summary>
	public static class GlobalMapStates
	{
		public const int Normal = 0;
		public const int Towers = 1;
		public const int BunkerMap = 2;
	}
}
