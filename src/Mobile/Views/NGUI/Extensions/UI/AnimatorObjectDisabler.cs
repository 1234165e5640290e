/*
 * Switches Target on or off through EnableObject and DisableObject, which do nothing while Target
 * is unassigned; Awake only logs a missing Target or Animator and does not stop the component.
 */
using UnityEngine;
using System.Reflection;
using Assets.Core.Dependencies.Logging;

namespace Assets.Mobile.Views.NGUI.Extensions.UI {
	public class AnimatorObjectDisabler : MonoBehaviour  {
	
		#region Logging
		
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		#endregion
		
	
		public GameObject Target;
		public Animator Animator; 

		void Awake() {
			if (Target == null) {
				Log.Debug("AnimatorObjectDisabler: target object is NULL");
			}
			if (Animator == null) {
				Log.Debug("AnimatorObjectDisabler: Animator is NULL");				
			}
		}

		public void EnableObject() {
			if (Target == null) {
				return;
			}
			Target.SetActive(true);
		} 
		
		public void DisableObject() {
			if (Target == null) {
				return;
			}            
			Target.SetActive(false);
		}  

	}
}
