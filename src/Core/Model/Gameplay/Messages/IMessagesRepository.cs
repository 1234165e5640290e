/*
 * Read access to messages, dialogs and adviser reports, with unread counts and bool checks of
 * whether conversations or reports have been requested. GetReports and GetUnreadReportsCount come
 * in both a single-adviser form and a params form. GetReportsCount takes only one adviser.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Messages.Data;

namespace Assets.Core.Model.Gameplay.Messages
{
    public interface IMessagesRepository
	{
		Message GetMessage(long id);
		IEnumerable<Message> Messages { get; }

		MessageDialog GetDialog(long usedId);
		IEnumerable<MessageDialog> Dialogs { get; }

	    IEnumerable<Message> GetReports(AdviserTypeId adviserType);
        IEnumerable<Message> GetReports(params AdviserTypeId[] adviserTypes);

        int GetReportsCount(AdviserTypeId adviserType);

	    int GetUnreadDialogsCount();
	    int GetUnreadReportsCount(AdviserTypeId adviserType);
		int GetUnreadReportsCount(params AdviserTypeId[] adviserTypes);

	    bool IsConversationsRequested();
	    bool IsConversationRequested(long userId);
	    bool IsReportsRequested(AdviserTypeId adviserTypeId);
    }
}
