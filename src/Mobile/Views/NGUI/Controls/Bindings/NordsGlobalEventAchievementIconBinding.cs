/*
 * Picks the sprite name for an achievement icon: a few fixed id groups are redirected to shared
 * icons from SpriteNames, and every other id uses the "q_<id>" pattern. The three id groups do not
 * overlap, so at most one branch assigns overwrap.
 */
using System.Globalization;

namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using UnityEngine;

    /// <summary>
    /// Created for Nords quest icons
    /// </summary>
    [AddComponentMenu("Braredex/Bindings/Nords Global Event Achievement Quest Icon Binding")]
    public class NordsGlobalEventAchievementIconBinding : AchievementIconBinding
    {
        protected override string GetSpriteName(int id)
        {
            AchievementIcons? overwrap = null;

            if (id == 160005 ||
                 id == 160007)
            {
                overwrap = AchievementIcons.GoldLocation;
            }
            if ((id >= 160000 && id <= 160003) ||
                 id == 160008)
            {
                overwrap = AchievementIcons.RaidAttack;
            }
            if (id >= 70001 && id <= 70010)
            {
                overwrap = AchievementIcons.AllResources;
            }


            if (overwrap == null)
            {
                // The invariant culture keeps the digits unlocalized, so id 160004 gives
                // "q_160004".
                return string.Format("q_{0}", id.ToString(CultureInfo.InvariantCulture));
            }

            var intOverwrap = (int)overwrap;

            // An enum value outside SpriteNames falls back to the "q_<id>" name instead of
            // indexing out of range.
            var name = intOverwrap >= 0 && intOverwrap < SpriteNames.Count ?
                SpriteNames[intOverwrap] :
                string.Format("q_{0}", id.ToString(CultureInfo.InvariantCulture));
            return name;
        }
    }
}
