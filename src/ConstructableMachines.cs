/*
 * Records one placed machine: its grid cell, world placement, offset and rotation, plus the name,
 * prefab and ID taken from a ConstructableMachineData.
 */
using UnityEngine;

/// <summary>
/// What was built where, kept by FactoryManager for saving.
/// </summary>
public class ConstructableMachines
{
    public Vector3Int gridAddress;
    public Vector3 placementPosition;
    public Vector3 placementOffSet;
    public Quaternion placementRotation;
    public string machineName;
    public GameObject MachinePrefab;
    public int UniquePrefabID;

    public ConstructableMachines(Vector3Int _gridAddress, Vector3 _placementPosition, Vector3 _placementOffSet, Quaternion _placementRotation, ConstructableMachineData _data)
    {
        gridAddress = _gridAddress;
        placementPosition = _placementPosition;
        placementOffSet = _placementOffSet;
        placementRotation = _placementRotation;
        // Only the name, prefab and ID come from the data; its Size is not kept.
        machineName = _data.MachineName;
        MachinePrefab = _data.ItemPrefab;
        UniquePrefabID = _data.UniqueID;
    }
}
