namespace Assets.Mobile.ViewModel.Base.Helpers
{
    /// <summary>
    /// NotInAlliance is 0, so it is the default; None is last at 9 and is not the default.
    /// </summary>
    public enum TournamentMultiplierDisplayState
    {
        NotInAlliance,

        //Trial period
        TrialPeriod,

        //Bonus applied
        IsActiveAllianceMemberWithMultiplier,
        
        //Reward, no bonus.
        IsActiveAllianceMemberWithReward,
        
        //no reward, no bonus.
        NoReward,
        
        //no bonus
        NoMultiplier,

        //no reward, no bonus.
        NoRewardAndMultiplier,

        //Personal bonuses
        PersonalBonuses,

        FirstJoinedAllianceAfterStart,

        None
    }
}
