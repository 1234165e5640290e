/*
 * Read-only base for the membership view. Initialize binds to the alliance's membership data,
 * Clear drops it, and the properties read from it. The collections are ReadOnlyCollection wrappers
 * over the live lists, so they show later edits made through the writable subclass. The three
 * UserEvent fields are the change signals that the subclass enqueues.
 */
namespace Assets.Core.Model.Gameplay.Alliances
{
  using System.Collections.ObjectModel;

  using Assets.Core.Model.Common.Events;
  using Data;

  using Assets.Core.Model.Common.Settings;

  public abstract class MembershipWrapperReadOnly : BaseAllianceWrapper
  {
    public UserEvent MembersChanged = new UserEvent("Membership.MembersChanged");
    public UserEvent RequestsChanged = new UserEvent("Membership.RequestsChanged");
    public UserEvent IvitationsChanged = new UserEvent("Membership.IvitationsChanged");

    /// <summary>
    /// Null before Initialize and after Clear, so reading any property then throws a
    /// NullReferenceException.
    /// </summary>
    protected AllianceMembershipData MembershipData;

    protected override void Initialize(Assets.Core.Model.Gameplay.Alliances.Data.Alliance alliance)
    {
      // The base is bound first, then this view's data.
      base.Initialize(alliance);
      MembershipData = alliance.GameData.MembershipData.MustBeUpdatable();
    }

    protected override void Clear()
    {
      // The base is cleared before the membership reference is dropped.
      base.Clear();
      MembershipData = null;
    }

    public int MembersLimit
    {
      get { return MembershipData.MembersLimit; }
    }

    public bool NewMembersEnabled
    {
      get { return MembershipData.NewMembersEnabled; }
    }

    public int? RequiredMemberLevel
    {
      get { return MembershipData.RequiredMemberLevel; }
    }

    public Language Language
    {
      get { return MembershipData.Language; }
    }

    public ReadOnlyCollection<AllianceMember> Members
    {
      // This wraps the current list. It is not a copy.
      get { return MembershipData.Members.AsReadOnly(); }
    }

    public ReadOnlyCollection<AllianceRequest> Requests
    {
      get { return MembershipData.RequestsReceived.AsReadOnly(); }
    }

    public ReadOnlyCollection<AllianceInvitation> Invitations
    {
      get { return MembershipData.InvitationsSent.AsReadOnly(); }
    }

    public AllianceMember GetMember(long userId)
    {
      // Returns the first member with that UserId, or null when there is none.
      return MembershipData.Members.Find(m => m.UserId == userId);
    }
  }
}
