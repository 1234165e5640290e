/*
 * Maps a user note to an avatar key, and a favorite-user category to an icon index. Two special
 * photo markers become fixed ids; anything else falls back to the sector avatar.
 */
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Users.Notes;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class AvatarHelper
    {
        public const string LapidusId = "edifier";
        public const string MorganaId = "enemy";

        public const string Lapidus = "[lapidus]";
        public const string Morgana = "[morgana]";

        public const string DefaultAvatar = "0";
        /// <summary>
        /// A photo URL other than the two markers is never returned. The method falls through to
        /// SectorAvatar, and to DefaultAvatar "0" when that is null.
        /// </summary>
        public static string GetAvatarString(UserNote note)
        {
            if (!string.IsNullOrEmpty(note.PhotoUrl))
            {
                string photoUrl = note.PhotoUrl;
                
                if (photoUrl != null)
                {
                    switch (photoUrl)
                    {
                        case Lapidus: return LapidusId;
                        case Morgana: return MorganaId;
                    }
                }
            }

            return note.SectorAvatar ?? DefaultAvatar;
        }

        /// <summary>
        /// Indices 0 to 4 follow the listed categories; any other value yields -1, which callers
        /// must handle as no icon.
        /// </summary>
        public static int GetFavoriteUserIconTypeId(FavoriteUserTypeId type)
        {
            switch (type)
            {
                case FavoriteUserTypeId.Robbery:
                    return 0;
                case FavoriteUserTypeId.Cooperation:
                    return 1;
                case FavoriteUserTypeId.Intelligence:
                    return 2;
                case FavoriteUserTypeId.Revenge:
                    return 3;
                case FavoriteUserTypeId.Info:
                    return 4;
                default:
                    return -1;
            }
        }
    }
}
