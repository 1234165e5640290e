/*
 * Alliance extension entry: an id, the members limit it carries and its price as Resources.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceExtension
    {
        [Json("i")]
        public int Id;

        [Json("l")]
        public int MembersLimit;

        [Json("p")]
        public Resources Price;
    }
}
