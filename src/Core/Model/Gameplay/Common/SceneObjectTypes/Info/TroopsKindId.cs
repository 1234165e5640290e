namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum TroopsKindId
	{
		Attacking = 0,
		Defensive = 1,
		Recon = 2,
		/// <summary>
		/// All = 3 is a plain value, not a combination of the other kinds.
		/// </summary>
		All = 3,
		/// <summary>
		/// No static troops type of this version has this kind.
		/// </summary>
		Mother = 4
	}
}
