using System;

namespace Assets.Core.Model.Utils.Attributes
{
    /// <summary>
    /// Properties of a TournamentStatsType member; Alliance marks statistics counted for the
    /// alliance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TournamentStatsTypeAttribute : Attribute
    {
        public bool Alliance { get; set; }
    }
}
