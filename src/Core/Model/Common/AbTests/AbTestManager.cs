using System.Collections.Generic;

namespace Assets.Core.Model.Common.AbTests
{
    /// <summary>
    /// The A/B test groups the server put the user in at sign-in.
    /// </summary>
    public class AbTestManager
    {
        private volatile HashSet<int> _groupIds = new HashSet<int>();

        public bool IsUserInGroup(AbTestGroupId groupId)
        {
            return _groupIds.Contains((int) groupId);
        }

        /// <summary>
        /// Replaces the groups; null leaves the user in none.
        /// </summary>
        public void Update(List<int> groupIds)
        {
            _groupIds = groupIds == null ? new HashSet<int>() : new HashSet<int>(groupIds);
        }
    }
}
