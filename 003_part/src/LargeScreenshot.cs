/*
 * Declares inspector-editable settings for a component that Unity only lets sit beside a Camera.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class LargeScreenshot : MonoBehaviour {

	public bool takeScreenshot = false;
	public Shader DepthShader = null;

	public int scale = 2;

	public bool mergeScreenshots = true;
	public bool ExitAfterScreenshot = true;
}
