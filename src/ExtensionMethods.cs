/*
 * Static extension helpers for Unity objects: component-presence checks, layer-mask tests, UI
 * rectangle overlap, 2D collision ignoring and collider toggling, and parsing stage-style name
 * strings. The methods are independent of one another and keep no shared state. Every collider
 * helper reads Collider2D components at the moment of the call, so colliders added later are not
 * covered.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System;

public static class ExtensionMethods
{
     /// <summary>
     /// Each Has* helper reports whether the matching Unity lookup found anything; the InParent and
     /// InChildren variants also check the object itself, because Unity's lookups start there.
     /// </summary>
     public static bool HasComponent<T>(this GameObject obj) where T : Component
     {
         return obj.GetComponent<T>() != null;
     }

     public static bool HasComponent<T>(this Transform obj) where T : Component
     {
         return obj.GetComponent<T>() != null;
     }

     public static bool HasComponentInParent<T>(this GameObject obj) where T : Component
     {
         return obj.GetComponentInParent<T>() != null;
     }

     public static bool HasComponentInParent<T>(this Transform obj) where T : Component
     {
         return obj.GetComponentInParent<T>() != null;
     }

     public static bool HasComponentInChildren<T>(this GameObject obj) where T : Component
     {
          return obj.GetComponentInChildren<T>() != null;
     }

     public static bool HasComponentInChildren<T>(this Transform obj) where T : Component
     {
          return obj.GetComponentInChildren<T>() != null;
     }

     public static bool Included(this int layer, LayerMask layermask)
     {
          // OR-ing the layer's bit into the mask leaves the mask unchanged only if that bit was
          // already set. For example, layer 3 gives bit 8, and mask 8 | 8 = 8 returns true, while
          // mask 4 | 8 = 12 returns false.
          return layermask == (layermask | (1 << layer));
     }

     public static bool RectOverlaps(this RectTransform rectTrans1, RectTransform rectTrans2)
     {
          // If either transform is missing, the result is "no overlap" rather than an exception.
          if (rectTrans1 == null || rectTrans2 == null)
          {
               return false;
          }

          // Each Rect takes the transform's localPosition as its x/y minimum corner and uses the
          // RectTransform's rect width and height, so positions are compared in local (parent)
          // space.
          Rect rect1 = new Rect(rectTrans1.localPosition.x, rectTrans1.localPosition.y, rectTrans1.rect.width, rectTrans1.rect.height);
          Rect rect2 = new Rect(rectTrans2.localPosition.x, rectTrans2.localPosition.y, rectTrans2.rect.width, rectTrans2.rect.height);

          return rect1.Overlaps(rect2);
     }

     /// <summary>
     /// Every collider on obj is paired with every collider on ignoreObj, so 2 and 3 colliders make
     /// 6 calls. The result is false when either side has none. Passing active = false restores
     /// collisions between the pairs.
     /// </summary>
     public static bool IgnoreCollisions2D(this GameObject obj, GameObject ignoreObj, bool active = true)
     {
          var count = 0;
          var colliders = obj.GetComponents<Collider2D>();
          var ignoreColliders = ignoreObj.GetComponents<Collider2D>();

          foreach (var thisCol in colliders)
          {
               foreach (var ignoreCol in ignoreColliders)
               {
                    Physics2D.IgnoreCollision(thisCol, ignoreCol, active);
                    count++;
               }
          }

          return count > 0;
     }

     /// <summary>
     /// Pairs each of obj's own colliders with the single given collider. The result is false only
     /// when obj has no Collider2D.
     /// </summary>
     public static bool IgnoreCollisions2D(this GameObject obj, Collider2D col_ignored, bool active)
     {
          var count = 0;
          var colliders = obj.GetComponents<Collider2D>();

          foreach (var thisCol in colliders)
          {
               Physics2D.IgnoreCollision(thisCol, col_ignored, active);
               count++;
          }

          return count > 0;
     }

     /// <summary>
     /// The obj side includes obj and its active descendants; the ignoreObj side covers only
     /// ignoreObj's own colliders.
     /// </summary>
     public static bool IgnoreCollisions2DOfChildren(this GameObject obj, GameObject ignoreObj, bool active)
     {
          int count = 0;
          var colliders = obj.GetComponentsInChildren<Collider2D>();
          var ignoreColliders = ignoreObj.GetComponents<Collider2D>();

          foreach (var thisCol in colliders)
          {
               foreach (var ignoreCol in ignoreColliders)
               {
                    Physics2D.IgnoreCollision(thisCol, ignoreCol, active);
                    count++;
               }
          }

          return count > 0;
     }

     /// <summary>
     /// The ignoreObj side includes ignoreObj and its active descendants; every one of them is
     /// paired with the single collider col.
     /// </summary>
     public static bool IgnoreCollisions2DWithChildren(this Collider2D col, GameObject ignoreObj, bool active)
     {
          int count = 0;
          var ignoreColliders = ignoreObj.GetComponentsInChildren<Collider2D>();

          foreach (Collider2D ignoreCol in ignoreColliders)
          {
               Physics2D.IgnoreCollision(col, ignoreCol, active);
               count++;
          }

          return count > 0;
     }

     /// <summary>
     /// obj's own colliders are paired with those of ignoreObj and its active descendants.
     /// </summary>
     public static bool IgnoreCollisions2DWithChildren(this GameObject obj, GameObject ignoreObj, bool active)
     {
          int count = 0;
          var colliders = obj.GetComponents<Collider2D>();
          var ignoreColliders = ignoreObj.GetComponentsInChildren<Collider2D>();

          foreach (var thisCol in colliders)
          {
               if (thisCol.gameObject.GetInstanceID() == obj.GetInstanceID())
               {
                    foreach (var ignoreCol in ignoreColliders)
                    {
                         Physics2D.IgnoreCollision(thisCol, ignoreCol, active);
                         count++;
                    }
               }
          }

          return count > 0;
     }

     public static Collider2D[] GetCollider2DIncludeChild(this GameObject obj)
     {
          var colliders = obj.GetComponents<Collider2D>().ToList();

          // GetComponentsInChildren includes the root, whose colliders are already listed, so
          // they are left out of it.
          if (obj.transform.childCount > 0)
          {
               colliders.AddRange(obj.GetComponentsInChildren<Collider2D>().Where(c => c.gameObject != obj));
          }

          // Root colliders come first, then the descendants'. With no children, only the root's
          // list is returned.
          return colliders.ToArray();
     }

     /// <summary>
     /// Sets the active all Colliders. 設定狀態物件上的所有碰撞盒。
     /// </summary>
     /// <param name="transform">物件</param>
     /// <param name="active">是否為啟用狀態</param>
     /// <param name="includeTrigger">包含觸發器</param>
     public static void SetActiveAllColliders(this Transform transform, bool active, bool includeTrigger = true)
     {
          var colliders = transform.GetComponents<Collider2D>();

          foreach (var col in colliders)
          {
               // When includeTrigger is true, every collider is set. When it is false, trigger
               // colliders keep their current enabled state.
               if (!includeTrigger && !col.isTrigger || includeTrigger)
               {
                    col.enabled = active;
               }
          }
     }

     /// <summary>
     /// SeActive collider2Ds include children.設定狀態物件自己跟其下子物件的所有碰撞盒。
     /// </summary>
     /// <param name="transform">Object.物件</param>
     /// <param name="active">Is active.</param>
     /// <param name="includeTrigger">Include trigger.</param>
     public static void SetActiveCollidersIncludeChildren(this Transform transform, bool active, bool includeTrigger = true)
     {
          var colliders = transform.GetComponents<Collider2D>();
          
          foreach (var col in colliders)
          {
               if (!includeTrigger && !col.isTrigger || includeTrigger)
               {
                    col.enabled = active;
               }
          }

          // This second pass reaches descendants, again honouring includeTrigger.
          var colliders_childs = transform.GetComponentsInChildren<Collider2D>();

          foreach (var col in colliders_childs)
          {
               if (!includeTrigger && !col.isTrigger || includeTrigger)
               {
                    col.enabled = active;
               }
          }
     }

     public static void SetMaterialColliders(this Transform transform, PhysicsMaterial2D mat = null)
     {
          var colliders = transform.GetComponents<Collider2D>();

          foreach (var col in colliders)
          {
               // Only solid colliders get the material. The default null clears each one's shared
               // material.
               if (!col.isTrigger)
               {
                    col.sharedMaterial = mat;
               }
          }
     }

     public static bool IsNameContain(this Transform transform, string _name)
     {
          // Both sides are lowercased, so the substring match ignores case. A null _name throws
          // here.
          _name = _name.ToLower();
          return transform.name.ToLower().Contains(_name);
     }

     /// <summary>
     /// Gets the stage number.
     /// </summary>
     /// <returns>The stage number.</returns>
     /// <param name="stageName">assign name (regex must be "^w(\\d{1})s(\\d{1,2})$")</param>
     public static int GetStageNum(this string stageName)
     {
          int result = 0;
          // The number runs from after the first 's' to the end. "w1s5" (length 4) reads 1 digit,
          // giving 5. "w1s12" (length 5) reads 5 - 3 = 2 digits, giving 12.
          int length = stageName.Length == 4 ? 1 : stageName.Length - 3;
          // If parsing fails, result stays 0, so malformed names yield 0 rather than an error.
          int.TryParse(stageName.Substring(stageName.IndexOf('s') + 1, length), out result);
          return result;
     }

     /// <summary>
     /// Gets the world number.
     /// </summary>
     /// <returns>The world number.</returns>
     /// <param name="stageName">assign name (1st character must be 'w', regex must be "^w(\\d{1})s(\\d{1,2})$")</param>
     public static int GetWorldNum(this string stageName)
     {
          int result = 0;
          // Reads the single character after the first 'w', so "w3s10" gives 3. A non-digit yields
          // 0.
          int.TryParse(stageName.Substring(stageName.IndexOf('w') + 1, 1), out result);
          return result;
     }

     public static int GetChildCountWithPrefix(this Transform parent, string prefix)
     {
          int result = 0;

          // Enumerating a Transform visits only direct children. The prefix is matched anywhere in
          // the child's name, with case counted.
          foreach (Transform child in parent)
          {
               if (child.name.Contains(prefix))
               {
                    result += 1;
               }
          }
          return result;
     }

     public static bool IsEquals(this string compare, params string[] strs)
     {
          // Returns true if compare equals any argument, using case-sensitive string equality. An
          // empty argument list gives false.
          return strs.Any(s => compare.Equals(s));
     }

     public static bool IsEquals(this int compare, params int[] numbers)
     {
          return numbers.Any(s => compare.Equals(s));
     }

		public static Transform GetParentObjectByName(this string objName)
		{
			if (objName != string.Empty)
			{
				Transform fatherObj;

				// GameObject.Find sees only active objects. When none matches, a new empty root
				// object with that name is created, so any non-empty name returns a Transform.
				if (GameObject.Find(objName))
				{
					fatherObj = GameObject.Find(objName).transform;
				}
				else
				{
					fatherObj = new GameObject(objName).transform;
				}

				return fatherObj;
			}

			return null;
		}

		/// <summary>
		/// Gets the prefix of the given name seperated by dash.
		/// ex: world_1-1 => world_1
		/// </summary>
		/// <returns>The prefix.</returns>
		/// <param name="name">Name.</param>
		public static string GetPrefix(this string name)
		{
			string result = string.Empty;

			if (name.IndexOf('-') != -1)
			{
				result = name.Substring(0, name.IndexOf('-'));
			}

			return result;
		}

		/// <summary>
		/// Gets the prefix using given seperator.
		/// </summary>
		/// <returns>The prefix.</returns>
		/// <param name="name">Name.</param>
		/// <param name="separator">Separator.</param>
		public static string GetPrefix(this string name, char separator)
		{
			// The char default '\0' is treated as "no separator given" and falls back to the dash.
			if (separator == default(char))
			{
				separator = '-';
			}

			string result = string.Empty;

			// If the separator is absent, or is the first character, the result is an empty
			// string.
			if (name.IndexOf(separator) != -1)
			{
				result = name.Substring(0, name.IndexOf(separator));
			}

			return result;
		}

     public static void SetAnimFreezing(this Animator anim, bool freezing)
     {
          if (anim == null)
          {
               return;
          }

          // 0 stops playback through the controller's "AnimSpeedMultiplier" parameter, and 1
          // restores normal speed.
          float speed = freezing ? 0 : 1;
          
          // An inactive or disabled animator is skipped, so a freeze requested then is not applied
          // later.
          if (anim.isActiveAndEnabled)
          {
               anim.SetFloat("AnimSpeedMultiplier", speed);
          }
     }
}
