/*
 * Looks up sound assets by object name from a configured list, caching each result.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Config;

namespace Assets.Core.Views.Base.Sound
{
    public class SoundAssetsProvider : ProjectConfigurationObject<SoundAssetsProvider>, IProjectRuntimeConfig
    {
        public List<SoundAsset> SoundAssets;

        private readonly Dictionary<string, SoundAsset> _cache  = new Dictionary<string, SoundAsset>();

        public SoundAsset GetAssetByName(string assetName)
        {
            SoundAsset result;
            if (!_cache.TryGetValue(assetName, out result))
            {
                result = SoundAssets.FirstOrDefault(s => s != null && s.name.Equals(assetName));
                
                // Misses are cached as null too, so a name is searched only once, and the list is
                // not rescanned if it changes later.
                _cache.Add(assetName, result);
            }

            return result;
        }
    }
}
