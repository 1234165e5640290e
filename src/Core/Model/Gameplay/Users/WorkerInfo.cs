/*
 * Describes one construction worker slot: its state, the scene object it serves, its price and an
 * optional end time. SetState overwrites every field at once, so any argument left out is reset to
 * null or false.
 */
using SceneObject = Assets.Core.Model.Gameplay.Common.SceneObjects.SceneObject;
using Resources = Assets.Core.Model.Gameplay.Common.Resources;

namespace Assets.Core.Model.Gameplay.Users
{
	public class WorkerInfo
	{
		public WorkerInfo()
		{
		}

		/// <summary>
		/// Starts as Disabled, the enum's zero value, until SetState is called.
		/// </summary>
		public WorkerState State { get; private set; }

		public SceneObject SceneObject { get; private set; }

		public Resources Price { get; private set; }

		public enum WorkerState
		{
			Disabled = 0,

			Ready = 1,

			Busy = 2
		}

		/// <summary>
		/// Worker is working until this time.
		/// </summary>
		public System.DateTime? Until { get; private set; }

		/// <summary>
		/// If true, this worker is temporary.
		/// </summary>
		public bool Expired { get; private set; }

		public bool IsWorkerInProgress
		{
			// Each link is null-checked, so a slot with no scene object or no construction info
			// reads false.
			get { return SceneObject != null && SceneObject.ConstructionInfo != null && SceneObject.ConstructionInfo.IsInProgress; }
		}

		public bool IsTemporary()
		{
			// A worker counts as temporary if it has an end time or is flagged Expired.
			return Until.HasValue || Expired;
		}

		public void SetState(WorkerState newState, SceneObject so = null, Resources price = null, System.DateTime? until = null, bool expired = false)
		{
			State = newState;
			SceneObject = so;
			Price = price;
			Until = until;
			Expired = expired;
		}
	}
}
