/*
 * A join request: the requesting user id and its date.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceRequest
    {
        [Json("i")]
        public long UserId;
        [Json("d")]
        public DateTime Date;
    }
}
