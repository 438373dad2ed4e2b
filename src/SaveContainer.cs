/*
 * Serializable structs that nest into a save. A scene holds an array of machines plus the player's
 * rig and camera pose. Each machine carries an array of the items inside it. Player preferences
 * are kept in a separate struct, outside the scene data.
 */
using UnityEngine;

[System.Serializable]
public struct ItemsSaveData
{
    public string ItemName;
    public float pathPosition;
    /// <summary>
    /// Holds an integer index, paired with the float position along a path above.
    /// </summary>
    public int pathToFollowIndex;
    public Vector3 entryPoint;

}

[System.Serializable]
public struct MachinesSaveData
{
    public Vector3Int gridAddress;
    public Vector3 placementPosition;
    public Vector3 placementOffSet;
    /// <summary>
    /// Stored as a Quaternion here, whereas ConstructedItems keeps its rotation as an int.
    /// </summary>
    public Quaternion placementRotation;
    public float speed;
    public string MachineName;
    public GameObject ItemPrefab;
    public int UniquePrefabID; // stream write, can't write a prefab
    public ItemsSaveData[] ItemsIn; // list of items in machine
}

[System.Serializable]
public struct PlayerSaveData
{
    public Vector3 RigPosition;
    public Quaternion RigRotation;
    public Vector3 CamPosition;
    /// <summary>
    /// The camera rotation is stored as a Vector3, unlike the rig's Quaternion.
    /// </summary>
    public Vector3 CamRotation;
}

[System.Serializable]
public struct SceneSaveData
{
    public MachinesSaveData[] Machines;

    public PlayerSaveData PlayerSceneData;

}


[System.Serializable]
public struct PlayerPrefsSaveData
{
    // player prefs
    public string playerName;
    public float playerMoveSpeed;
    public float playerKeyboardHorizontalRotationSpeed;
    public float playerMouseHorizRotationSpeed;
    public float playerVerticalRotationSpeed;
    public float playerZoomSpeed;
    public float playerGameSpeedMultiplier;
    public string playerlastSave;
    public int playerSaveEveryMinutes;
}
