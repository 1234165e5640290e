/*
 * Describes the device, operating system and app build as a JSON object. The short strings in
 * JsonAttribute are the serialized names, so changing one changes the format while renaming a
 * field does not. Fields marked CanBeNull may be absent. UseNewManifest is the only field with a
 * non-default starting value, true.
 */
using JetBrains.Annotations;
using Json;

namespace Assets.Core.Model.Common.Settings
{
	public class DeviceData
	{
		[JsonAttribute("ot")]
		public DeviceOSId DeviceType;

		[JsonAttribute("l")]
		[CanBeNull]
		public string DeviceLocale;

		[JsonAttribute("os")]
		public string OperatingSystem;

		[JsonAttribute("ov")]
		public string OsVersion;

		[JsonAttribute("d")]
		[CanBeNull]
		public string Device;

		[JsonAttribute("dn")]
		[CanBeNull]
		public string DeviceCodeName;

		[JsonAttribute("t")]
		[CanBeNull]
		public string PushNotificationsToken;

		[JsonAttribute("bn")]
		public string ApplicationClientName;

		[JsonAttribute("bt")]
		public string BuildTag;

		[JsonAttribute("bv")]
		public string BuildVersion;

		[JsonAttribute("cv")]
		public string AppClientVersion;

		[JsonAttribute("mp")]
		public string ModelAndProduct;

		[JsonAttribute("al")]
		public string ApiLevel;

		[JsonAttribute("iv")]
		public string IncrementalVersion;

		[JsonAttribute("tc")]
		public string TexturesCompression;

		[JsonAttribute("nm")]
		public bool UseNewManifest = true;

		[JsonAttribute("an")]
		[CanBeNull]
		public string AndroidId;

		[JsonAttribute("vc")]
		public string VersionCode;

		[JsonAttribute("ai")]
		[CanBeNull]
		public string AdvertiserIdentifier;

		[JsonAttribute("vi")]
		[CanBeNull]
		public string VendorIdentifier;
	}
}
