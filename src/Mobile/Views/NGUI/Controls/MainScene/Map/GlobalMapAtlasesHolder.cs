/*
 * Atlas holder that reports the global map atlas type for its atlases.
 */
using Assets.Mobile.Views.NGUI.Extensions.Misc;

namespace Assets.Mobile.Views.NGUI.Controls.MainScene.Map
{
    public class GlobalMapAtlasesHolder : AtlasHolderBehavior
    {
        public override AtlasTypes AtlasesType
        {
            get { return AtlasTypes.GlobalMap; }
        }
    }
}
