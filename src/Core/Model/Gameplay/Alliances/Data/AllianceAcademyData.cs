/*
 * Academy settings of an alliance. Clone uses MemberwiseClone, and every field is a value type, so
 * the copy shares no state with the source.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceAcademyData
    {
        [Json("e")]
        public bool AcademyEnabled;
        [Json("w")]
        public bool? AcademyWasEverEnabled;
        [Json("u")]
        public int CurrentCapacity;
        public AllianceAcademyData()
        {
        }

        public AllianceAcademyData Clone()
        {
            return (AllianceAcademyData)MemberwiseClone();
        }
    }
}
