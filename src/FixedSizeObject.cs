/*
 * Keeps an object the same size and place on screen while the main orthographic camera zooms.
 * Start records the starting orthographic size, scale and viewport position. Each LateUpdate then
 * rescales and repositions the object whenever the size has changed since the last frame.
 */
using UnityEngine;

/// <summary>
/// Fixed size object.
/// 固定畫面大小的物體。根據物體一開始的 scale size 跟當前畫面大小的比差來做縮放。或者物體一開始的 localscale 除以當前畫面大小的比差來做成固定大小。
/// </summary>
public class FixedSizeObject : MonoBehaviourExtend
{
     private float orthoSizeOrigin;
     private float preOrthoSize;
     private Vector3 scaleOrigin;
     private Vector3 viewportPosition;

     // Use this for initialization
     void Start()
     {
          orthoSizeOrigin = Camera.main.orthographicSize;
          preOrthoSize = orthoSizeOrigin;
          scaleOrigin = transform.localScale;
          viewportPosition = Camera.main.WorldToViewportPoint(transform.position);
     }

     void LateUpdate()
     {
          float nowOrthoSize = Camera.main.orthographicSize;

          if (preOrthoSize != nowOrthoSize)
          {
               // Scale grows in proportion to the orthographic size. Starting at 5 and zooming to
               // 10 doubles the scale, which cancels the apparent shrink.
               transform.localScale = scaleOrigin * nowOrthoSize / orthoSizeOrigin;

               transform.position = Camera.main.ViewportToWorldPoint(viewportPosition);

               preOrthoSize = Camera.main.orthographicSize;
          }
     }
}
