/*
 * Answers spatial queries over the unit notes held by the NoteManager base, treating each note as
 * a line segment from From to To. A note matches an area when CohenSutherlandClipping.Clip of that
 * segment against the area's rectangle returns true. Both queries scan every note while holding a
 * lock on Notes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;

namespace Assets.Core.Model.Gameplay.Units.Notes
{
    public class UnitNoteManager : NoteManager<UnitNoteId, UnitNote>
    {
        public UnitNoteManager()
        {
        }

        public List<UnitNote> GetByMapRect(MapRect rect)
        {
            lock (Notes)
            {
                return Notes.Values.Where(note =>
                            CohenSutherlandClipping.Clip(rect, note.From, note.To)
                            ).ToList();
            }
        }

        /// <summary>
        /// Each block id becomes a square rectangle that is tested against all notes, so the cost
        /// grows with blocks times notes, and an empty id list yields an empty dictionary.
        /// </summary>
        public Dictionary<UnitNoteId, UnitNote> GetByBlockIds(IEnumerable<int> blockIds, int blockSize)
        {
            lock (Notes)
            {
                var ret = new Dictionary<UnitNoteId, UnitNote>();

                foreach (var blockId in blockIds)
                {
                    var blockMapRect = BlockToRect(blockId, blockSize);
                    foreach (var note in Notes.Values)
                    {
                        // A note crossing several blocks, or a repeated block id, is still added
                        // only once.
                        if (ret.ContainsKey(note.Id))
                            continue;

                        if (CohenSutherlandClipping.Clip(blockMapRect, note.From, note.To))
                        {
                            ret.Add(note.Id, note);
                        }
                    }
                }

                return ret;
            }
        }

        private MapRect BlockToRect(int blockId, int blockSize)
        {
            var pos = blockId.FromBlockId(blockSize);

            // The rectangle starts at the block's corner and spans blockSize on both axes; for
            // example, corner (64,128) with size 32 gives X 64–96 and Y 128–160.
            return new MapRect
                   {
                       X1 = pos.X,
                       Y1 = pos.Y,
                       X2 = pos.X + blockSize,
                       Y2 = pos.Y + blockSize
                   };
        }
    }
}
