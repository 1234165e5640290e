/*
 * Atlas holder that reports the Sector atlas type to its base.
 */
using Assets.Mobile.Views.NGUI.Extensions.Misc;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Sector
{
	public class SectorAtlasesHolder : AtlasHolderBehavior
	{
		public override AtlasTypes AtlasesType { get { return AtlasTypes.Sector; }}
	}
}
