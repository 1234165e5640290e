namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    /// <summary>
    /// Each second variant is one above its base, e.g. Armoured 4 and Armoured2 5; the view's
    /// TroopsGroupTypes repeats the base values. Recon and AdditionalInfantry follow Bugs; Missile
    /// 20 stands apart.
    /// </summary>
    public enum TroopsGroupId
	{
		Infantry = 0,
		Infantry2 = 1,
		Artillery = 2,
		Artillery2 = 3,
		Armoured = 4,
		Armoured2 = 5,
		Aerospace = 6,
		Aerospace2 = 7,
		Robots = 8,
		Bugs = 9,
		Recon = 10,
		AdditionalInfantry = 11,
        Missile = 20
	}
}
