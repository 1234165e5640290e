/*
 * Maps numeric tower skin ids to sprite names from a configured array of names.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Core.Dependencies.Config;

namespace Assets.Mobile.Views.Base.Misc
{
    [Serializable]
    public class TowerSkinNameHelper : ProjectConfigurationObject<TowerSkinNameHelper>, IProjectRuntimeConfig
    {
        public const string Mask = "towerSkin_{0}";

        public string[] SkinNames = new string[0];

        public TowerSkinNameHelper()
        { }

        /// <summary>
        /// Parses id as an index: with three names, "2" gives SkinNames[2], while "7", non-numeric
        /// text or an empty array give the unformatted Mask.
        /// </summary>
        public string GetSpriteName(string id)
        {
            int intId;
            return (SkinNames.Length > 0 && int.TryParse(id, out intId) && intId < SkinNames.Length) ? SkinNames[intId] : Mask;
        }
    }
}
