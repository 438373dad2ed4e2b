/*
 * Pools preview belt objects keyed by the connection type of each of their four sides. Awake
 * registers the singleton and runs FillAllFaces once per prefab field. That builds a copy of the
 * prefab's visual with belt materials swapped, then registers one shared pool under all four
 * rotations of its pattern. GetPreBuildConvey reuses or clones an object for a pattern and turns
 * it to that pattern's facing. RetPreBuildConvey and RecallAllPreBuildConvey deactivate objects
 * and find their pool again through the pattern stored by instance ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class BufferPreBuildConveys : MonoBehaviour
{

  /* Pre Building Belts Prefabs */
  [Header("Pre-Building Belts Prefabs")]
  [SerializeField] Material preBuiltMaterialShader;
  [SerializeField] GameObject crossOOII;
  [SerializeField] GameObject deflectOIOI;
  [SerializeField] GameObject merge2aIINO;
  [SerializeField] GameObject merge2bIONI;
  [SerializeField] GameObject merge2cOINI;
  [SerializeField] GameObject merge3aOIII;
  [SerializeField] GameObject simpleNONI;
  [SerializeField] GameObject splitter2aOONI;
  [SerializeField] GameObject splitter2bOINO;
  [SerializeField] GameObject splitter2cIONO;
  [SerializeField] GameObject splitter3aOOOI;
  [SerializeField] GameObject turn1aNNOI;
  [SerializeField] GameObject turn1bONNI;
  public static BufferPreBuildConveys Instance { get; private set; }

  public void Awake()
  {
    if (Instance != null && Instance != this)
    {
      Destroy(this);
      return;
    }
    else
    {
      Instance = this;
    }
    LoadAllPrefabs();
  }

  /// <summary>
  /// One rotation of a belt shape: side types in order, pooled objects, the template to clone and a
  /// facing from 0 to 3. Copies share the same prefabList reference, so all rotations built from
  /// one prefab draw from and return to one list.
  /// </summary>
  private struct PreConvey
  {
    public (ConnectionType, ConnectionType, ConnectionType, ConnectionType) cType;
    public List<GameObject> prefabList;
    public GameObject originalPrefab;
    public int facingDirection;

    public PreConvey(List<GameObject> _prefabList, GameObject _originalPrefab, string _cType, int _facingDirection = 0)
    {
      prefabList = _prefabList;
      ConnectionType[] connTypes = new ConnectionType[4];
      originalPrefab = _originalPrefab;
      for (int i = 0; i < 4; i++)
      {
        if (_cType[i] == 'O' || _cType[i] == 'o')
        {
          connTypes[i] = ConnectionType.output;
        }
        else if (_cType[i] == 'I' || _cType[i] == 'i')
        {
          connTypes[i] = ConnectionType.input;
        }
        else
        {
          connTypes[i] = ConnectionType.none;
        }
      }
      cType = (connTypes[0], connTypes[1], connTypes[2], connTypes[3]);
      facingDirection = _facingDirection;
    }

    /// <summary>
    /// Removes and returns the first pooled object, or null on an empty list; it never clones.
    /// </summary>
    public GameObject GetObject()
    {
      if (prefabList.Count > 0)
      {
        GameObject output = prefabList[0];
        prefabList.RemoveAt(0);
        return output;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Each side moves one place and facing grows by one mod 4: "NONI" at 0 becomes "INON" at 1,
    /// "NINO" at 2, "ONIN" at 3.
    /// </summary>
    public PreConvey Right()
    {
      string rotatedCTYPES = (cType.Item4 == ConnectionType.output ? "O" : cType.Item4 == ConnectionType.input ? "I" : "N") +
        (cType.Item1 == ConnectionType.output ? "O" : cType.Item1 == ConnectionType.input ? "I" : "N") +
        (cType.Item2 == ConnectionType.output ? "O" : cType.Item2 == ConnectionType.input ? "I" : "N") +
        (cType.Item3 == ConnectionType.output ? "O" : cType.Item3 == ConnectionType.input ? "I" : "N");
      return new PreConvey(prefabList, originalPrefab, rotatedCTYPES, (facingDirection + 1) % 4);
    }
  }

  private void LoadAllPrefabs()
  {
    FillAllFaces(simpleNONI, "NONI");
    FillAllFaces(crossOOII, "OOII");
    FillAllFaces(deflectOIOI, "OIOI");
    FillAllFaces(turn1aNNOI, "NNOI");
    FillAllFaces(turn1bONNI, "ONNI");
    FillAllFaces(merge3aOIII, "OIII");
    FillAllFaces(merge2aIINO, "IINO");
    FillAllFaces(merge2bIONI, "IONI");
    FillAllFaces(merge2cOINI, "OINI");
    FillAllFaces(splitter3aOOOI, "OOOI");
    FillAllFaces(splitter2aOONI, "OONI");
    FillAllFaces(splitter2bOINO, "OINO");
    FillAllFaces(splitter2cIONO, "IONO");
  }

  /// <summary>
  /// allGameObjects records, per instance ID, the pattern an object was registered under so returns
  /// can find its pool.
  /// </summary>
  Dictionary<(ConnectionType, ConnectionType, ConnectionType, ConnectionType), PreConvey> buffer = new Dictionary<(ConnectionType, ConnectionType, ConnectionType, ConnectionType), PreConvey>();
  Dictionary<int, (ConnectionType, ConnectionType, ConnectionType, ConnectionType)> allGameObjects = new Dictionary<int, (ConnectionType, ConnectionType, ConnectionType, ConnectionType)>();
  List<GameObject> inUseGameObjects = new List<GameObject>();

  /// <summary>
  /// pc is a struct copy, but its list is shared, so RemoveAt changes the stored pool. Nothing here
  /// activates the object. Unknown patterns give null and facing 0. Example: turn "NNOI" requested
  /// as (I,N,N,O) has facing 1 and is turned 90 degrees about Y.
  /// </summary>
  public GameObject GetPreBuildConvey((ConnectionType, ConnectionType, ConnectionType, ConnectionType) _cType, out int facingDirection)
  {
    if (buffer.TryGetValue(_cType, out PreConvey pc))
    {
      GameObject output;
      if (pc.prefabList.Count > 0)
      {
        output = pc.prefabList[0];
        pc.prefabList.RemoveAt(0);
      }
      else
      {
        output = Instantiate(pc.originalPrefab);
        allGameObjects.Add(output.GetInstanceID(), _cType);
      }

      inUseGameObjects.Add(output);
      output.transform.rotation = Quaternion.AngleAxis(90 * pc.facingDirection, Vector3.up);
      facingDirection = pc.facingDirection;
      return output;
    }
    facingDirection = 0;
    return null;
  }
  /// <summary>
  /// Objects not handed out by this pool have no allGameObjects entry, and the indexer then throws
  /// KeyNotFoundException.
  /// </summary>
  public void RetPreBuildConvey(GameObject _preBuildConvey)
  {
    _preBuildConvey.SetActive(false);
    inUseGameObjects.Remove(_preBuildConvey);
    (ConnectionType, ConnectionType, ConnectionType, ConnectionType) _cType = allGameObjects[_preBuildConvey.GetInstanceID()];
    buffer[_cType].prefabList.Add(_preBuildConvey);
  }

  public void RecallAllPreBuildConvey()
  {
    inUseGameObjects.ForEach(go =>
    {
      go.SetActive(false);
      var _cType = allGameObjects[go.GetInstanceID()];
      buffer[_cType].prefabList.Add(go);
    });
    // Cleared after the loop, since removing entries inside ForEach would break the iteration.
    inUseGameObjects.Clear();
  }

  /// <summary>
  /// visual stays as the inactive template that later clones copy and is never handed out; greenObj
  /// is the one object pooled up front.
  /// </summary>
  private void FillAllFaces(GameObject _prefab, string _cType)
  {
    //Get the basic info about the prefab (cType)
    var cType = ToConnType(_cType);

    //Copy the game object
    GameObject visual = GameObject.Instantiate(Utils.GetGameObjectChildren(_prefab, "visual")[0]);

    //Set the game object inactive
    visual.SetActive(false);

    //Eliminate all unsual children, and change the material of the belts!
    int visualChildCount = visual.transform.childCount;
    // Children whose names start with "belt" in any case get the preview material, and all other
    // children are hidden.
    for (int i = 0; i < visualChildCount; i++)
    {
      GameObject child = visual.transform.GetChild(i).gameObject;
      if (child.name.ToLower().StartsWith("belt"))
      {
        child.GetComponent<Renderer>().material = preBuiltMaterialShader;
      }
      else
      {
        child.SetActive(false);
      }
    }

    GameObject greenObj = Instantiate<GameObject>(visual);
    allGameObjects.Add(greenObj.GetInstanceID(), cType);
    greenObj.SetActive(false);

    //Add it into the dictionary with this rotation.
    PreConvey pcConv = new PreConvey(new List<GameObject> { greenObj }, visual, _cType);
    // TryAdd keeps the first entry, so repeated rotations of symmetric shapes such as "OIOI" keep
    // the earlier one.
    buffer.TryAdd(cType, pcConv);

    //Define all other rotations, rotating from this one!
    PreConvey right1 = pcConv.Right();
    buffer.TryAdd(right1.cType, right1);
    PreConvey right2 = right1.Right();
    buffer.TryAdd(right2.cType, right2);
    PreConvey right3 = right2.Right();
    buffer.TryAdd(right3.cType, right3);
  }

  /// <summary>
  /// Same parsing as the PreConvey constructor.
  /// </summary>
  private (ConnectionType, ConnectionType, ConnectionType, ConnectionType) ToConnType(string _cType)
  {
    ConnectionType[] connTypes = new ConnectionType[4];
    for (int i = 0; i < 4; i++)
    {
      if (_cType[i] == 'O' || _cType[i] == 'o')
        connTypes[i] = ConnectionType.output;
      else if (_cType[i] == 'I' || _cType[i] == 'i')
        connTypes[i] = ConnectionType.input;
      else
        connTypes[i] = ConnectionType.none;
    }
    return (connTypes[0], connTypes[1], connTypes[2], connTypes[3]);
  }


}
