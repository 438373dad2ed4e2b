/*
 * Records, for each of a cell's four sides, which kind of connection that side takes.
 */
using UnityEngine;


public struct CellInputOutput
{
    public ConnectionType top;
    public ConnectionType right;
    public ConnectionType bottom;
    public ConnectionType left;
}

public enum ConnectionType
{
    any,
    output,
    input,
    none
}
