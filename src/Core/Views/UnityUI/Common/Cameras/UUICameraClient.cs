/*
 * Camera client that takes its provider from UUIGlobalCameraProvider by ClientType; Sector and Map
 * give their providers and any other value gives null.
 */
using Assets.Core.Views.UnityUI.Common.Camera;

namespace Assets.Core.Views.UnityUI.Common.Cameras
{
	public abstract class UUICameraClient : CameraClient
	{
		public ClientType ClientType;

		protected override UniversalCameraProvider GetProvider()
		{
			switch (ClientType)
			{
				case ClientType.Sector:
					return UUIGlobalCameraProvider.SectorCameraProvider;

				case ClientType.Map:
					return UUIGlobalCameraProvider.MapCameraProvider;
					
				default:
					return null;
			}
		}
	}
}
