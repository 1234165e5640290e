/*
 * Each frame eases the transform toward a target built from the X, Y and Z inputs, working
 * directly on the quaternion's x, y and z components with w fixed at 1. The inputs are remapped (Z
 * to x, -X to y, Y to z), scaled by Mul and capped by Limit. The rotation then steps a Speed
 * fraction of the remaining distance, with a minimum step per axis taken from MinDecrement.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Assets.Core.Views.Base.Common.Cameras
{
	public class CameraRotator : MonoBehaviour
	{
		[Range(-1, 1)]
		public float X;
		[Range(-1, 1)]
		public float Y;
		[Range(-1, 1)]
		public float Z;
		public Vector3 Mul = new Vector3(1f, 1f, 1f);
		public Vector3 Limit = new Vector3(45f, 45f, 45f);
		[Range(0f, 1f)]
		public float Speed = 0.1f;
		/// <summary>
		/// Holds one entry per axis, read at indexes 0 to 2, so Update needs at least three
		/// entries.
		/// </summary>
		[Range(0f, 0.005f)]
		public List<float> MinDecrement = new List<float>() { 0.0005f, 0.001f, 0.0005f };

		private void Update()
		{
			Vector3 input = new Vector3(X, Y, Z);

			// Reads raw quaternion components rather than Euler angles, so the target uses the
			// same raw units.
			Vector3 prev = new Vector3(transform.rotation.x, transform.rotation.y, transform.rotation.z);

			float u = input.z * Mul.x;
			float v = -input.x * Mul.y;
			float w = input.y * Mul.z;
			
			// Each component is capped at Limit/90; with Limit 45 the cap is 0.5, so 0.8 becomes
			// 0.5 and -0.8 becomes -0.5.
			Vector3 target = new Vector3((System.Math.Abs(u) * 90f) < Limit.x ? u : Limit.x / 90f * (u < 0 ? -1 : 1), (System.Math.Abs(v) * 90f) < Limit.y ? v : Limit.y / 90f * (v < 0 ? -1 : 1), (System.Math.Abs(w) * 90f) < Limit.z ? w : Limit.z / 90f * (w < 0 ? -1 : 1));
			Vector3 distance = new Vector3(target.x - prev.x, target.y - prev.y, target.z - prev.z);
			Vector3 speed = new Vector3(distance.x * Speed, distance.y * Speed, distance.z * Speed);

			// A step smaller than the minimum is raised to it with its sign kept, and zero counts
			// as positive; for example, 0.0001 on x becomes 0.0005.
			Vector3 speedClamped = new Vector3((System.Math.Abs(speed.x) < MinDecrement[0]) ? MinDecrement[0] * (speed.x < 0 ? -1 : 1) : speed.x,
				(System.Math.Abs(speed.y) < MinDecrement[1]) ? MinDecrement[1] * (speed.y < 0 ? -1 : 1) : speed.y,
				(System.Math.Abs(speed.z) < MinDecrement[2]) ? MinDecrement[2] * (speed.z < 0 ? -1 : 1) : speed.z);

			// If the step would reach or pass the target, the value snaps to the target, so the
			// minimum step never overshoots.
			float x = (prev.x <= target.x && prev.x + speedClamped.x >= target.x) || (prev.x >= target.x && prev.x + speedClamped.x <= target.x) ? target.x : prev.x + speedClamped.x;
			float y = (prev.y <= target.y && prev.y + speedClamped.y >= target.y) || (prev.y >= target.y && prev.y + speedClamped.y <= target.y) ? target.y : prev.y + speedClamped.y;
			float z = (prev.z <= target.z && prev.z + speedClamped.z >= target.z) || (prev.z >= target.z && prev.z + speedClamped.z <= target.z) ? target.z : prev.z + speedClamped.z;
			
			// The quaternion is built with w set to 1 and is not normalized here.
			transform.rotation = new Quaternion(x, y, z, 1f);
		}
	}
}
