/*
 * Moves an object back and forth along x or y between its start position and distance away. Each
 * frame it eases toward a target, and on arrival flips direction and sets a new target. Clearing
 * isFloating, directly or via SetActive, pauses the motion in place.
 */
using UnityEngine;

public class FloatingObject : MonoBehaviourExtend
{
     /// <summary>
     /// 漂浮速度。
     /// </summary>
     public float speed;

     /// <summary>
     /// 漂浮距離。
     /// </summary>
     public float distance;

     /// <summary>
     /// 是否垂直。沒打勾時為水平，打勾時為垂直。
     /// </summary>
     public bool vertical;

     /// <summary>
     /// 是否啟用漂浮。
     /// </summary>
     public bool isFloating = true;

     private Vector3 targetPos;
     /// <summary>
     /// 漂浮方向。預設為1。-1即反向漂浮。
     /// </summary>
     private float direction;
     
     // Use this for initialization
     void Start()
     {
          // The first target is distance ahead along the chosen axis. A negative distance starts
          // the motion the other way.
          targetPos = new Vector3(
                         vertical ? transform.position.x : transform.position.x + (distance),
                         vertical ? transform.position.y + (distance) : transform.position.y,
                         transform.position.z);
          direction = 1;
     }
     
     void Update()
     {
          if (isFloating)
          {
               // Each frame covers the fraction deltaTime * speed of the remaining gap, so motion
               // slows near the target. Lerp clamps that fraction at 1, and a speed of 0 never
               // moves the object.
               Vector3 moveTo = Vector3.Lerp(transform.position, targetPos,
                                             Time.deltaTime * speed);

               transform.position = new Vector3(moveTo.x, moveTo.y, transform.position.z);

               // Arrival is a 0.01 tolerance on the moving axis only, since the eased approach
               // gets ever closer to the target without reaching it.
               bool reachedTarget = vertical ? Mathf.Abs(targetPos.y - transform.position.y) < 0.01f :
                                    Mathf.Abs(targetPos.x - transform.position.x) < 0.01f;

               if (reachedTarget)
               {
                    direction *= -1;
                    // The new target is measured from where the object stopped. With distance 2
                    // from y = 0, it reverses near 1.99 and heads for about -0.01.
                    targetPos = new Vector3(
                                   vertical ? transform.position.x : transform.position.x + (distance * direction),
                                   vertical ? transform.position.y + (distance * direction) : transform.position.y,
                                   transform.position.z);
               }
          }
     }

     public void SetActive(bool active)
     {
          isFloating = active;
     }
}
