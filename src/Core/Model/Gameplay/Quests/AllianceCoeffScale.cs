using System;
using Json;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class AllianceCoeffScale : Scale<long, double>
    {
        /// <summary>
        /// Min members count in alliance 
        /// </summary>
        [JsonAttribute("x")]
        public int AllianceMembersCountMin;
        
        /// <summary>
        /// Max members count in alliance
        /// </summary>
        [JsonAttribute("y")]
        public int AllianceMembersCountMax;

        public AllianceCoeffScale()
        {
        }

        public AllianceCoeffScale(int minMembers, int maxMembers)
        {
            AllianceMembersCountMin = minMembers;
            AllianceMembersCountMax = maxMembers;
        }

        public AllianceCoeffScale Assign(Scale<long, double> src)
        {
            if (src == null)
            {
                throw new ArgumentNullException();
            }
            
            foreach (var pair in src.Items)
            {
                Add(pair.Key, pair.Value);
            }

            return this;
        }

        public AllianceCoeffScale Clone()
        {
            var scale = this.Clone<AllianceCoeffScale>();
            scale.AllianceMembersCountMin = AllianceMembersCountMin;
            scale.AllianceMembersCountMax = AllianceMembersCountMax;
            return scale;
        }
    }
}
