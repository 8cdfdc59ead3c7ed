/*
 * Each frame, rotates the object about its vertical axis only, facing along the direction from the
 * main camera to the object.
 */
using UnityEngine;

namespace VALTERO.Tools
{
	public class FaceCamera : MonoBehaviour
	{
		void Update ()
		{
			var euler = Quaternion.LookRotation(transform.position - Camera.main.transform.position).eulerAngles;
			euler.x = euler.z = 0.0f;
			transform.rotation = Quaternion.Euler(euler);
		}
	}
}
