/*
 * Holds four inspector flags and four pairs of bound transforms, with no logic.
 */
using UnityEngine;

public class ScreenMinMax : MonoBehaviour
{
	public bool ground;
	public bool underground, sky, halloween;
	public Transform groundMin, groundMax;
	public Transform  underMin, underMax;
	public Transform skyMin, skyMax;
	public Transform hwMin, hwMax;
}
