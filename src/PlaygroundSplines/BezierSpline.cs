/*
 * Declares the three control point modes and the two spline modes, Vector3 and Transform.
 */
using UnityEngine;

namespace PlaygroundSplines
{
    public enum BezierControlPointMode
    {
        Aligned,
        Mirrored,
        Free
    }
    public enum SplineMode
    {
        Vector3,
        Transform
    }
}
