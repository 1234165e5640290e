/*
 * Each time it is enabled, builds a perspective matrix from FOV, Znear, Zfar and the current
 * screen aspect. It stores the matrix in every listed material's CustomProjection property.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Misc
{
    public class SetShaderPerspectiveMatrix : MonoBehaviour
	{
		public float FOV;
		public float Znear;
		public float Zfar;

		public Material[] MatToSetPerspective;
		private void OnEnable()
		{
			float width = Screen.width;
			float height = Screen.height;
			// Float division keeps the fraction: 1920 / 1080 gives about 1.78, not 1.
			float aspect = width / height;
			Matrix4x4 perspective_matrix = Matrix4x4.Perspective(FOV, aspect, Znear, Zfar);
			for (int i = 0, imax = MatToSetPerspective.Length; i < imax; ++i)
				MatToSetPerspective[i].SetMatrix("CustomProjection", perspective_matrix);
		}
	}
}
