using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
	/// <summary>
	/// Holds component for allow sattelites components to comunicate with main compoent.
	/// </summary>
	public class ComponentHolder : MonoBehaviour
	{
		/// <summary>
		/// Component, attached to game object.
		/// </summary>
		public Component HoldedComponent;
		
		/// <summary>
		/// Identifies "language" type for satelites.
		/// </summary>
		public string Tag;
	}
}
