using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One grid cell: what stands there and the ports it has. A value type, so FactoryManager writes it
/// back after each change.
/// </summary>
public struct CellProperties
{
    public Vector3Int gridAddress;
    public Vector3 worldPosition;
    public bool isFree;
    // Set while gathering the cells a placement would take; false for taken and neighbouring cells.
    public bool toOccupy;
    public bool isBelt;
    public MachineBase machineInCell;
    public Dictionary<Vector3, ConnectPointBase> connections;
    public CellInputOutput cellInputOutput;

    public CellProperties(Vector3Int _gridAddress, Vector3 _worldPosition)
    {
        gridAddress = _gridAddress;
        worldPosition = _worldPosition;
        isFree = true;
        toOccupy = false;
        isBelt = false;
        machineInCell = null;
        connections = new Dictionary<Vector3, ConnectPointBase>();
        cellInputOutput = default;
    }
}
