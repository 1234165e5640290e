/*
 * Unity component that activates only the object at Index in Objects, hides the others and reports
 * each change through OnChange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map {
	public class Demultiplexer : MonoBehaviour {

		public event Action<int> OnChange;

		public List<GameObject> Objects;

		/// <summary>
		/// Starting at -1 keeps Awake's assignment of 0 from being skipped as unchanged.
		/// </summary>
		private int _index = -1;

		public GameObject Selected { get; private set; }

		public int Index {
			get { return _index; }
			set { SetNewValue(value); }
		}

		protected void Awake() {
			Index = 0;
		}

		protected void Reset() {
		}

		private void SetNewValue(int value) {
			if(value == _index) {
				return;
			}
			for(var i = 0; i < Objects.Count; i++) {
				var go = Objects[i];
				if(go != null && i != value) {
					go.SetActive(false);
				}
			}
			// An out-of-range index hides every object but is still stored and reported.
			if(value >= 0 && value < Objects.Count) {
				Selected = Objects[value];
				Selected.SetActive(true);
			}
			_index = value;
			if(OnChange != null) {
				OnChange(_index);
			}
		}
	}
}
