/*
 * Keeps alliance notes keyed by long id and refreshes a note's member count from visit data.
 */
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceNoteManager : NoteManager<long, AllianceNote>
    {
        public AllianceNoteManager()
        {
        }

        public void UpdateFromVisitData(long id, AllianceGameData gameData)
        {
            lock (Notes)
            {
                AllianceNote note;
                // An unknown id returns inside the lock, so PostUpdate is skipped for it. For a
                // known id, PostUpdate runs only after the lock is released.
                if (!Notes.TryGetValue(id, out note))
                    return;

                // Requires gameData.MembershipData and its Members list to be non-null.
                note.MembersCount = gameData.MembershipData.Members.Count;
            }

            PostUpdate(id);
        }
    }

}
