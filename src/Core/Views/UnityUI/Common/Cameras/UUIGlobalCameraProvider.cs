/*
 * Static holder for the sector and map camera providers read by UUICameraClient. Both start null
 * and change only through the setters, which notify no one.
 */
using Assets.Core.Views.UnityUI.Common.Camera;

namespace Assets.Core.Views.UnityUI.Common.Cameras
{
	public class UUIGlobalCameraProvider
	{
		private static UniversalCameraProvider _sectorCameraProvider;
		private static UniversalCameraProvider _mapCameraProvider;

		public static UniversalCameraProvider SectorCameraProvider
		{
			get { return _sectorCameraProvider; }
		}

		public static UniversalCameraProvider MapCameraProvider
		{
			get { return _mapCameraProvider; }
		}

		public static void SetSetorCameraProvider(UniversalCameraProvider provider)
		{
			_sectorCameraProvider = provider;
		}

		public static void SetMapCameraProvider(UniversalCameraProvider provider)
		{
			_mapCameraProvider = provider;
		}
	}
}
