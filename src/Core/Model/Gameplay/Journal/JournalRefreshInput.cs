/*
 * Request part naming the last journal record the client applied.
 */
namespace Assets.Core.Model.Gameplay.Journal
{
    public class JournalRefreshInput
    {
        [Json.Json("i")]
        public long LastKnownClientJournalRecordId;
    }
}
