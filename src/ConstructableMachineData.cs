using UnityEngine;

/// <summary>
/// The machine part of a ConstructableMachines entry.
/// </summary>
public struct ConstructableMachineData
{
    public string MachineName;
    public Vector3Int Size;
    public GameObject ItemPrefab;
    public int UniqueID;
}
