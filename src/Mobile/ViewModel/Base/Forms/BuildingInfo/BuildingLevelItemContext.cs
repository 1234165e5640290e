/*
 * Turns a building level's built and current-level flags into a localized caption, stored in a
 * string property for binding. A caller fills Parameters and passes them to Set, which picks one
 * of three localization keys.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
    public class BuildingLevelItemContext : SimpleContext, ISettableContext<BuildingLevelItemContext.Parameters>
    {
        public readonly StringProperty LevelText = new StringProperty();
        
        public BuildingLevelItemContext()
        {
        }

        public void Set(Parameters data)
        {
            LevelText.Set(GetLevelText(data));
        }

        private static string GetLevelText(Parameters data)
        {
            string id;
            // Being unbuilt takes priority over IsCurrentLevel, so an unbuilt building with
            // IsCurrentLevel true still gets the after-built text.
            if (!data.IsBuilt)
            {
                id = "controls-buildingInfoControl-bonuses-afterBuilt";
            }
            else if (!data.IsCurrentLevel)
            {
                id = "controls-buildingInfoControl-bonuses-afterUpgrade";
            }
            else
            {
                id = "controls-buildingInfoControl-bonuses-currentValue";
            }

            return !string.IsNullOrEmpty(id) ? Localizer.Instance.Localize(id) : string.Empty;
        }

        /// <summary>
        /// A default instance, with both flags false, yields the after-built caption.
        /// </summary>
        public struct Parameters
        {
            public bool IsCurrentLevel;
            public bool IsBuilt;
        }
    }
}
