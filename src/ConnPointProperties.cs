using UnityEngine;

/// <summary>
/// One connection point on a cell edge, holding at most one input and one output port. The flow
/// directions and the cells up and down the flow follow from those ports.
/// </summary>
public struct ConnPointProperties
{
    public Vector3 gridAddress;
    public Vector3 worldPosition;
    public InputPoint inputPoint;
    public OutputPoint outputPoint;

    // Stands for "no cell" when the point holds no port.
    public static readonly Vector3Int noCell = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);

    public Vector3 inputFlowDirection => inputPoint != null ? inputPoint.flowDirection : Vector3.zero;

    public Vector3 outputFlowDirection => outputPoint != null ? outputPoint.flowDirection : Vector3.zero;

    // The cell the items come from and the cell they go to through this point.
    public Vector3Int inputFromCellGrid => CellAlongFlow(-0.5f);

    public Vector3Int outputToCellGrid => CellAlongFlow(0.5f);

    private Vector3Int CellAlongFlow(float _halfStep)
    {
        Vector3 flow = inputPoint != null ? inputFlowDirection : outputFlowDirection;
        if (flow == Vector3.zero) return noCell;

        Vector3 inCell = gridAddress + flow * _halfStep;
        return new Vector3Int(Mathf.FloorToInt(inCell.x), Mathf.FloorToInt(inCell.y), Mathf.FloorToInt(inCell.z));
    }
}
