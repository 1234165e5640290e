using Assets.Mobile.Views.Base.Controls.MainScene.Sector;
using UnityEngine;

namespace Assets.Mobile.Views.Nords.Controls.MainScene.Sector
{
	public partial class NordsSectorView
	{
		/// <summary>
		/// Where the slots start relative to the sector.
		/// </summary>
		public Vector2 SlotsOffset;

		/// <summary>
		/// The sector's size is the one its camera is constrained to.
		/// </summary>
		Vector2 ISectorManager.SectorSize { get { return CameraConstrainControl.SectorSize; } }

		Vector2 ISectorManager.SlotsOffset { get { return SlotsOffset; } }
	}
}
