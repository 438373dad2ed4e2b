/*
 * Marks the four sides of a grid cell with moving arrows that show where the cell takes input and
 * where it gives output. Awake finds the side objects among the first child's children by name
 * prefix and gets the arrow pool, while SetIndicators records the cell's connections. Either call
 * may come first: each one sets its own flag, and the one that finds the other already done calls
 * SetArrows. SetArrows gives an output side an inward-moving arrow and an input side an outward
 * one, and sides with any other connection type get no arrow. SetDirections shows the sides by
 * rotating and activating the side objects instead.
 */
using System;
using UnityEngine;

using static DirectionalArrow;

public class SelectionCell : MonoBehaviour
{
    public GameObject top;
    public GameObject bottom;
    public GameObject left;
    public GameObject right;

    bool isStarted;
    bool isSetIndicators;


    ArrowsBuffer arrowsBuffer;
    CellInputOutput cellInputOutput;
    public void Awake()
    {
        // The side objects are expected as children of this object's first child.
        GameObject highlights = gameObject.transform.GetChild(0).gameObject;

        for (int i = 0, c = highlights.transform.childCount; i < c; i++)
        {
            // Names are lowercased, so matching ignores case and "bot" also matches "bottom". A
            // later child with the same prefix replaces an earlier one, and a side with no
            // matching child keeps its serialized value.
            string childName = highlights.transform.GetChild(i).name.ToLower();

            if (childName.StartsWith("top"))
            {
                top = highlights.transform.GetChild(i).gameObject;
            } else if (childName.StartsWith("bot"))
            {
                bottom = highlights.transform.GetChild(i).gameObject;
            } else if (childName.StartsWith("left"))
            {
                left = highlights.transform.GetChild(i).gameObject;
            } else if (childName.StartsWith("right"))
            {
                right = highlights.transform.GetChild(i).gameObject;
            }
        }

        arrowsBuffer = ArrowsBuffer.Instance;

        isStarted = true;
        // Awake completes a pending SetIndicators call with the same arrows.
        if (isSetIndicators)
        {
            SetArrows();
        }
    }

    public void SetIndicators(CellInputOutput _cellInputOutput)
    {
        cellInputOutput = _cellInputOutput;
        // Lets Awake place the arrows if this call arrives before the side objects are found.
        isSetIndicators = true;

        if (isStarted)
        {
            SetArrows();
        
        }
    }


    /// <summary>
    /// Takes an arrow from the pool, parents it to the side object and copies that side's world
    /// position and rotation, so the arrow sits at the side's pivot and faces the same way.
    /// </summary>
    private void SetArrow(GameObject _parent, DirectionalArrow.ArrowMovingDirection _dir)
    {
        DirectionalArrow nextArrow = arrowsBuffer.getArrow();
        nextArrow.transform.parent = _parent.transform;

        nextArrow.transform.position = _parent.transform.position;
        nextArrow.transform.rotation = _parent.transform.rotation;

        nextArrow.GetStarted(_dir);
    }

    /// <summary>
    /// The sides are checked in the order top, right, bottom, left, and each side gets at most one
    /// arrow per call.
    /// </summary>
    private void SetArrows()
    {
        if (cellInputOutput.top == ConnectionType.output)
        {
            SetArrow(top, DirectionalArrow.ArrowMovingDirection.In);
        } else if (cellInputOutput.top == ConnectionType.input)
        {
            SetArrow(top, DirectionalArrow.ArrowMovingDirection.Out);
        }

        if (cellInputOutput.right == ConnectionType.output)
        {
            SetArrow(right, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if (cellInputOutput.right == ConnectionType.input)
        {
            SetArrow(right, DirectionalArrow.ArrowMovingDirection.Out);
        }

        if (cellInputOutput.bottom == ConnectionType.output)
        {
            SetArrow(bottom, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if (cellInputOutput.bottom == ConnectionType.input)
        {
            SetArrow(bottom, DirectionalArrow.ArrowMovingDirection.Out);
        }

        if (cellInputOutput.left == ConnectionType.output)
        {
            SetArrow(left, DirectionalArrow.ArrowMovingDirection.In);
        }
        else if (cellInputOutput.left == ConnectionType.input)
        {
            SetArrow(left, DirectionalArrow.ArrowMovingDirection.Out);
        }
    }

    // do not need legacy indicators no more
    private void SetDirections()
    {
        // On each side, output and input rotations differ by 180 degrees, for example 270 and 90
        // on top. A side whose type is neither is left as it was.
        if (cellInputOutput.top == ConnectionType.output)
        {
            top.transform.localRotation = Quaternion.Euler(0, 270, 0);
            top.SetActive(true);
        }
        else if (cellInputOutput.top == ConnectionType.input)
        {
            top.transform.localRotation = Quaternion.Euler(0, 90, 0);
            top.SetActive(true);
        }

        if (cellInputOutput.right == ConnectionType.output)
        {
            right.transform.localRotation = Quaternion.Euler(0, 0, 0);
            right.SetActive(true);
        }
        else if (cellInputOutput.right == ConnectionType.input)
        {
            right.transform.localRotation = Quaternion.Euler(0, 180, 0);
            right.SetActive(true);
        }

        if (cellInputOutput.bottom == ConnectionType.output)
        {
            bottom.transform.localRotation = Quaternion.Euler(0, 90, 0);
            bottom.SetActive(true);
        }
        else if (cellInputOutput.bottom == ConnectionType.input)
        {
            bottom.transform.localRotation = Quaternion.Euler(0, 270, 0);
            bottom.SetActive(true);
        }

        if (cellInputOutput.left == ConnectionType.output)
        {
            left.transform.localRotation = Quaternion.Euler(0, 180, 0);
            left.SetActive(true);
        }
        else if (cellInputOutput.left == ConnectionType.input)
        {
            left.transform.localRotation = Quaternion.Euler(0, 0, 0);
            left.SetActive(true);
        }
    }
}
