namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// The group a troop type belongs to. The four main groups take the even values 0 to 6, each
    /// followed by its second line; the special groups come after them.
    /// </summary>
    public enum TroopsGroupId
    {
        Infantry = 0,
        Infantry2 = 1,
        Armoured = 2,
        Armoured2 = 3,
        Artillery = 4,
        Artillery2 = 5,
        Aerospace = 6,
        Aerospace2 = 7,
        Missile = 8,
        Robots = 9,
        Recon = 10,
        Bugs = 11,
        AdditionalInfantry = 12,
    }
}
