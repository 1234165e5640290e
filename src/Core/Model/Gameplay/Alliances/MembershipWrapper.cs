/*
 * Writable membership view over the shared AllianceMembershipData that the read-only base loads.
 * Each mutator edits a list, then enqueues its matching change event. The three settings
 * properties hide the base getters with setters that write straight through and enqueue no event.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Common.Settings;

namespace Assets.Core.Model.Gameplay.Alliances
{
  public class MembershipWrapper : MembershipWrapperReadOnly
  {
    public void RemoveRequestReceived(AllianceRequest request)
    {
      // Matching is by UserId, so every received request from that user is removed, not only the
      // passed instance.
      MembershipData.RequestsReceived.RemoveAll(allianceRequest => allianceRequest.UserId == request.UserId);
      RequestsChanged.Enqueue();
    }

    public void RemoveAllRequestReceived()
    {
      MembershipData.RequestsReceived.Clear();
      RequestsChanged.Enqueue();
    }

    public void AddInvitation(AllianceInvitation invitation)
    {
      // Adds without any duplicate check, while removal matches by UserId.
      MembershipData.InvitationsSent.Add(invitation);
      IvitationsChanged.Enqueue();
    }

    public void RemoveInvitation(AllianceInvitation invitation)
    {
      // Removes every sent invitation to the same UserId.
      MembershipData.InvitationsSent.RemoveAll(i => i.UserId == invitation.UserId);
      IvitationsChanged.Enqueue();
    }

    public void AddMember(AllianceMember member)
    {
      // No duplicate check here either. A second add for the same UserId gives two entries, and
      // RemoveMember drops both.
      MembershipData.Members.Add(member);
      MembersChanged.Enqueue();
    }

    public void RemoveMember(AllianceMember member)
    {
      MembershipData.Members.RemoveAll(m => m.UserId == member.UserId);
      MembersChanged.Enqueue();
    }

    public new bool NewMembersEnabled
    {
        get { return MembershipData.NewMembersEnabled; }
        set { MembershipData.NewMembersEnabled = value; }
    }

    public new int? RequiredMemberLevel
    {
        get { return MembershipData.RequiredMemberLevel; }
        set { MembershipData.RequiredMemberLevel = value; }
    }

    public new Language Language
    {
        get { return MembershipData.Language; }
        set { MembershipData.Language = value; }
    }
  }
}
