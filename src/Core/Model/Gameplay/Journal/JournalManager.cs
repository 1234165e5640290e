/*
 * Keeps the id of the last applied journal record and sends it with each autorefresh request. It
 * then applies the newer returned records to the user in ClientId order. All access to the id goes
 * through one lock, which AutorefreshSucceed takes inside an edit session on the user.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.AutoRefresh;
using Json;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Journal
{
    public class JournalManager
    {
        private long? _lastJorunalId;

        private readonly object _syncObject = new object();

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public void AutorefreshStarting(AutoRefreshRequestDto input)
        {
            lock (_syncObject)
            {
                // With no known id, the request carries no journal section.
                if (_lastJorunalId != null)
                    input.JournalRefresh = new JournalRefreshInput
                    {
                        LastKnownClientJournalRecordId = _lastJorunalId.Value
                    };
            }
        }

        public void AutorefreshSucceed(AutoRefreshResponseDto output)
        {
            var journalResponse = output.JournalRefresh;
            if (journalResponse == null)
                return;
            using (var user = AppModel.EditUser())
                lock (_syncObject)
                {
                    // orderby buffers the filtered records on the first iteration, so the filter
                    // sees the id as it was before the loop. With no known id, nothing is applied.
                    var events = from r in journalResponse.Records
                                 where _lastJorunalId != null &&
                                       r.ClientId > _lastJorunalId.Value
                                 orderby r.ClientId
                                 select r;
                    foreach (var recordCmd in events)
                    {
                        // Records with a positive revision below the user's are skipped and do not
                        // advance the id; revision 0 always applies. Example: with user revision
                        // 10, a record at revision 7 is skipped.
                        if (recordCmd.Revision > 0 && recordCmd.Revision < user.Revision)
                            continue;
                        _lastJorunalId = recordCmd.ClientId;
                        ApplyEvent(user, recordCmd);
                    }
                }
        }

        public void SetLastJournalId(long? id)
        {
            lock (_syncObject)
            {
                _lastJorunalId = id;
            }
        }

        private void ApplyEvent(UserEditGuard user, JournalRecord record)
        {
            if (record == null)
                throw new ArgumentNullException("record");
            var updateData = record.GetEvent();
            if (updateData != null)
            {
                updateData.Apply(user);
            }
            else
            {
                // A record without a recognised event is logged and dropped; the id has already
                // moved past it.
                Log.ErrorFormat("Event not found. Record: {0}",record.ToJsonStr());
            }
        }
    }
}
