/*
 * Kinds of sprite content, passed together with a sprite name to ISpriteProvider.GetSpriteByName.
 * Values run from 0 to 11 in declaration order, so inserting a member shifts every later value.
 * Each member is [UsedImplicitly], which keeps JetBrains code analysis from reporting it as
 * unused.
 */
using JetBrains.Annotations;

namespace Assets.Core.Views.Base.Common.UI
{
    public enum ContentType
    {
        [UsedImplicitly]
        Troops,

        [UsedImplicitly]
        Technologies,

        [UsedImplicitly]
        Languages,

        [UsedImplicitly]
        Skills,

        [UsedImplicitly]
        ClanBackgrounds,
        [UsedImplicitly]
        ClanLogos, 

        [UsedImplicitly]
        ClanBackgroundMask,

        [UsedImplicitly]
        Buildings,

        [UsedImplicitly]
        Rank,

        [UsedImplicitly]
        LocationsAvatars,

        [UsedImplicitly]
        MineLocationsAvatars,

        [UsedImplicitly]
        ClickersUnits
    }
}
