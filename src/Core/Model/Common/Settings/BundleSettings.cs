/*
 * Holds a bundle Manifest; nothing in this class sets it.
 */
using Assets.Core.Model.Gameplay.Login.Bundles;

namespace Assets.Core.Model.Common.Settings
{
	public class BundleSettings
	{
		public Manifest Manifest;
	}
}
