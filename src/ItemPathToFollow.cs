using UnityEngine;

/// <summary>
/// A route through a cell from an entry point to an exit point, bent through a control point (the
/// cell's centre); a straight route stays a straight line.
/// </summary>
public class ItemPathToFollow
{
    public Vector3 start;
    public Vector3 control;
    public Vector3 end;
    public float length;

    public ItemPathToFollow(Vector3 _start, Vector3 _control, Vector3 _end)
    {
        start = _start;
        control = _control;
        end = _end;

        // Measured along ten pieces of the curve.
        Vector3 last = start;
        for (int i = 1; i <= 10; i++)
        {
            Result(i / 10f, out var point, out _);
            length += Vector3.Distance(last, point);
            last = point;
        }
    }

    /// <summary>
    /// Position and facing at _t, from 0 at the start to 1 at the end.
    /// </summary>
    public void Result(float _t, out Vector3 _position, out Quaternion _rotation)
    {
        _t = Mathf.Clamp01(_t);
        float u = 1 - _t;
        _position = u * u * start + 2 * u * _t * control + _t * _t * end;

        Vector3 tangent = 2 * u * (control - start) + 2 * _t * (end - control);
        tangent.y = 0;
        _rotation = tangent == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(tangent);
    }
}
