/*
 * Links an alliance id to the id of an extension bought for it.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class BoughtAllianceExtension
    {
        [Json("a")]
        public long AllianceId;
        [Json("i")]
        public int ExtensionId;
    }
}
