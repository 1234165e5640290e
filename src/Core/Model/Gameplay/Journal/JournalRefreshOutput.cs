/*
 * Response part carrying journal records, which JournalManager filters and applies by ClientId.
 */
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Journal
{
    public class JournalRefreshOutput
    {
        [Json.Json("r")]
        public List<JournalRecord> Records;
    }
}
