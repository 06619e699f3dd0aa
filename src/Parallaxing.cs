/*
 * Moves a background layer horizontally by a scaled share of the camera's x movement, once per
 * camera follow through the AfterCameraFollow event. The offset is floored to four decimals and
 * never takes the layer left of minX.
 */
using UnityEngine;

public class Parallaxing : MonoBehaviourExtend {

	Transform cam;              
	Vector3 previousCamsPos;    
	float parallax;
	public float parallaxScale = 0.98f;
	public float minX = 38.4f;

	void Start () {

		cam = Camera.main.transform;
        
		previousCamsPos = cam.position;
		StageMngr.StageCamera.AfterCameraFollow += MoveParallaxing;
	}

	private void OnDestroy()
	{
		if (StageMngr)
		{
			StageMngr.StageCamera.AfterCameraFollow -= MoveParallaxing;
		}
	}

	public void MoveParallaxing()
	{
		parallax = Mathf.Floor((cam.position.x - previousCamsPos.x) * parallaxScale * 10000) / 10000f;
		// Shifts of 0.01 or less are dropped, yet the camera position is still recorded; a 0.5
		// camera move at scale 0.98 shifts the layer 0.49.
		if (Mathf.Abs(parallax) > 0.01f)
		{
			float newXpos = Mathf.Max(transform.position.x + parallax, minX);
			transform.position = new Vector3(newXpos, transform.position.y, transform.position.z);
		}
		previousCamsPos = cam.position;
	}
}
