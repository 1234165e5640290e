using UnityEngine;
using Assets.Mobile.Views.Base.Controls.MainScene.Sector;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map {
	/// <summary>
	/// Перемещение текстуры воды при помощи шейдера в зависимости от направления ветра
	/// </summary>
	[RequireComponent(typeof(WindControl))]
	public class MapWaterControl : MonoBehaviour
	{
		/// <summary>
		/// Компонент ветра
		/// </summary>
		private WindControl _windControl;

		/// <summary>
		/// Смещение текстуры воды
		/// </summary>
		private Vector2 _waterFlowOffset = new Vector2();

		/// <summary>
		/// Скорость перемещение текстуры воды
		/// </summary>
		public float WaterFlowSpeed = 0.01f;

		/// <summary>
		/// The WindControl is looked up once; Update uses it every frame.
		/// </summary>
		protected void Start() {
			_windControl = GetComponent<WindControl>();
		}

		protected void Update () {
			UpdateWater();
		}

		/// <summary>
		/// Обновляет текстуру воды
		/// </summary>
		private void UpdateWater()
		{
			UpdateOffset(ref _waterFlowOffset, _windControl.Wind, WaterFlowSpeed);
			Shader.SetGlobalVector("_FlowOffset", _waterFlowOffset);
		}

		/// <summary>
		/// Обновляет смещение текстуры воды в указанном направлении и определенной скоростью
		/// </summary>
		private static void UpdateOffset(ref Vector2 ofsset, Vector2 dir, float speed) {
			// The wind is normalized, so only its direction matters and speed sets the rate. At
			// speed 0.01 the texture takes 100 seconds to move one full tile.
			ofsset += dir.normalized * Time.deltaTime * speed;
			// The remainder keeps each component within (-1, 1) to preserve float precision;
			// negative values keep their sign.
			ofsset.x = ofsset.x%1;
			ofsset.y = ofsset.y%1;
		}
	}
}
