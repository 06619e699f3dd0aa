using System;
using UnityEngine;

/// <summary>
/// Path point; sorting puts start points first, then orders by seq.
/// </summary>
public class WayPoint : MonoBehaviour, IComparable<WayPoint>
{
    public float stayTime;  // Stay time on a way point.
    [HideInInspector] public float seq;
    public bool startPoint = false; // Set true when it's a start point in a movable rail.
    public bool endPoint = false;


    /// <summary>
    /// It gets the position of the game object.
    /// </summary>
    /// <value>The position of the game object.</value>
    public Vector3 Position
    {
        get
        {
            return transform.position;
        }
    }


    /// <summary>
    /// Compares the current object with another object of the same type.
    /// </summary>
    /// <param name="other">Another object to compare.</param>
    /// <returns>A value that indicates the relative order of the objects being compared.</returns>
    public int CompareTo(WayPoint other)
    {
        var order = startPoint.CompareTo(other.startPoint);
        // Negated so a point with startPoint true sorts before one without.
        order = -order;
        if (order == 0)
        {
            // seq decides order among points with the same startPoint; equal seq compares as
            // equal.
            order = seq.CompareTo(other.seq);
        }

        return order;
    }
}
