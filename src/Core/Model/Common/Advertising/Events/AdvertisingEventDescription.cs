/*
 * Holds one trackable event, fixed after construction: its service and settings-key name, its
 * flags for which services receive it, and whether it fires once or every time.
 */
using Assets.Core.Model.Common.Advertising.Enum;

namespace Assets.Core.Model.Common.Advertising.Events {
	public class AdvertisingEventDescription {
		public AdvertisingEventDescription(string name, ETrackingServices trackingServices, ETrackFrequency trackFrequency) {
			Name = name;
			TrackingServices = trackingServices;
			TrackFrequency = trackFrequency;
		}

		public string Name { get; private set; }
		public ETrackingServices TrackingServices { get; private set; }
		public ETrackFrequency TrackFrequency { get; private set; }
	}
}
