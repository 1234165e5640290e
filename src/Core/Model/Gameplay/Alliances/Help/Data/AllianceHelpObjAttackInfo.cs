using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Data
{
    /// <summary>
    /// Target of an attack help request: a sector owner, a tower or an alliance city, by id.
    /// </summary>
    public class AllianceHelpObjAttackInfo
    {
        [Json("e")]
        public long EntityId;
    }
}
