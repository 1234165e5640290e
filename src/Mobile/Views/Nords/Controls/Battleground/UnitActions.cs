namespace Assets.Mobile.Views.Nords.Controls.Battleground
{
    /// <summary>
    /// The steps of a unit's schedule in a battle replay.
    /// </summary>
    public enum UnitActions
    {
        Preparation,
        Fatality,
        MakeLoses,
        NeedMakeLoses,
        LosesOnAttack,
        TotalLoses,
        EndRoundFromStaying
    }
}
