/*
 * Base behaviour for machines: it finds its Input and Output child objects, turns them into
 * connect points keyed by grid position, and holds, moves, saves and destroys the items it
 * carries. Awake allocates every collection before SetConnectionsArray runs, because building
 * ports first clears and then refills them. StartOperating switches to moving mode, rebuilds
 * geometry and ports, lets the subclass build its paths through SetPathToFollow, and starts a
 * single coroutine that samples item rates once a second. Items sit on a path at a clamped 0 to 1
 * position read through ItemPathToFollow. They leave through RemoveItem, or through DestroyItem,
 * which returns them to the shared ObjectPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// stopped and moving decide whether items are accepted, and visual is the mode that shows
/// directional arrows without ports.
/// </summary>
public enum OperatingMode
{
    stopped,
    moving,
    visual
}

[SelectionBase]
public abstract class MachineBase : MonoBehaviour
{
    private float sideBarsRaisedY;

    [SerializeField]
    public float worldCellSize = 8f;

    [SerializeField]
    public float itemsSize = 2f;

    [SerializeField]
    protected int numbInputs;

    [SerializeField]
    protected int numbOutputs;

    [SerializeField]
    protected int pathsAvailable;

    [SerializeField]
    protected float maxItems = 5;

    [SerializeField]
    public float speed = 8f;

    [SerializeField]
    public bool isConveyorBelt;

    private float sideBarsScaleY = 2.5f;

    [SerializeField]
    public bool debugMe;

    [SerializeField]
    protected int totalItemsOutput = 1;

    [SerializeField]
    protected float itemsOutputedPerMinute = 1;

    [SerializeField]
    protected int totalItemsInput = 1;

    [SerializeField]
    protected float itemsInputedPerMinute = 1;

    protected float minSpaceBetweenItems = 0.15f;

    protected bool isEmpty = true;

    private ConstructEffect constructEffect;

    //A name provided only in the prefabs
    public string uniqueName;
    protected float timeoperating;
    protected int lastOutputVol;
    protected int lastInputVol;

    //Hold the paths this thing can take
    protected ItemPathToFollow[] pathsToFollowArray;

    public List<Item> ItemsIn;

    protected bool canTakeItem;
    protected OperatingMode mode;

    protected float pathLenght;

    protected float beltYPos;

    /// <summary>
    /// Samples of (milliseconds since startup, cumulative total) taken once a second by
    /// CalculateSpeedTimed, capped at ten entries each.
    /// </summary>
    protected List<(float, int)> outputTimes = new ();
    protected List<(float, int)> inputTimes = new ();
    private Coroutine speedSampler;

    public Vector3Int myTotalGridSize;

    protected Vector3 myTotalWorldSize;

    //position relative to the scale chosen, for facility purposes, because all structures will snap to the cellsize chosen.
    protected Vector3Int myGridPosition;

    protected Vector3Int myMinGridPosition;

    /// <summary>
    /// Both input and output points, keyed by their gridPosition; a later point with the same key
    /// overwrites the earlier one.
    /// </summary>
    protected Dictionary<Vector3, ConnectPointBase> allConnectPoints;

    protected List<DirectionalArrow> allDirectionalArrows;

    protected List<InputPoint> inputPoints;

    protected List<OutputPoint> outputPoints;

    protected ObjectPool itemsPool;

    protected ArrowsBuffer arrowsBuffer;

    protected abstract void SetPathToFollow();

    protected Bounds bounds => Utils.getBounds(gameObject);

    public int itemsInCount => ItemsIn.Count;

    protected virtual void Awake()
    {
        ItemsIn = new List<Item>();
        inputPoints = new List<InputPoint>();
        outputPoints = new List<OutputPoint>();
        allDirectionalArrows = new List<DirectionalArrow>();
        allConnectPoints = new Dictionary<Vector3, ConnectPointBase>();
        
        arrowsBuffer = ArrowsBuffer.Instance;

        // Only the slots are created here; SetPathToFollow in the subclass is where they are
        // filled.
        pathsToFollowArray = new ItemPathToFollow[pathsAvailable];

        GetBeltHeight();

        // Runs before uniqueName is built, so the Inp and Out counts in the generated name reflect
        // the ports found.
        SetConnectionsArray();

        if (uniqueName == null || uniqueName.Length < 2)
        {
            // The generated name cuts at the first "(" and keeps any text before it. A type
            // MyMachine on an object called "Splitter(Clone)" with 1 input and 2 outputs gets
            // MyMachine-Splitter-Inp1-Out2, using the full type name.
            int parenthIndex = name.IndexOf("(");
            int untilIndex = parenthIndex < 0 ? name.Length : parenthIndex;
            var theName = name.Substring(0, untilIndex);

            uniqueName = this.GetType().FullName + $"-{theName}-Inp{inputPoints.Count}-Out{outputPoints.Count}";
        }

        constructEffect = transform.Find("ConstructEffect").GetComponent<ConstructEffect>();

        SetBuffer();
    }

    /// <summary>
    /// Each second it records the current time and totals, then divides the items gained since the
    /// oldest sample by the minutes elapsed. With ten samples one second apart, 18 more inputs over
    /// 9 seconds gives 18 / 0.15 = 120 per minute. The oldest sample is dropped once there are more
    /// than ten, so the rate follows roughly the last ten seconds.
    /// </summary>
    IEnumerator CalculateSpeedTimed()
    {
        while (true)
        {
            var currentTime = Mathf.FloorToInt(Time.realtimeSinceStartup * 1000);

            outputTimes.Add((currentTime, totalItemsOutput));
            inputTimes.Add((currentTime, totalItemsInput));

            if (inputTimes.Count > 1)
            {
                itemsInputedPerMinute = (float)(totalItemsInput - inputTimes[0].Item2) / ((currentTime - inputTimes[0].Item1) / 60000);
            }

            if (outputTimes.Count > 1)
            {
                itemsOutputedPerMinute = (float)(totalItemsOutput - outputTimes[0].Item2) / ((currentTime - outputTimes[0].Item1) / 60000);
            }

            if (outputTimes.Count > 10) 
            { 
                outputTimes.RemoveAt(0); 
            }

            if (inputTimes.Count > 10)
            {
                inputTimes.RemoveAt(0);
            }

            yield return new WaitForSeconds(1f);
        }
    }

    // VIRTUAL METHODS

    public virtual float GetBeltHeight()
    {
        // Only conveyor belts read the height from a "belt" object under the first "visual" child;
        // other machines get beltYPos from their first port in SetConnectionsArray. If the lookup
        // finds nothing, the stored value is returned unchanged.
        if (isConveyorBelt)
        {
            var visual = Utils.GetGameObjectChildren(gameObject, "visual");
            if (visual.Length == 0) return beltYPos;

            var belt = Utils.GetGameObjectChildren(visual[0], "belt");
            if (belt.Length != 0) beltYPos = belt[0].transform.position.y;
        }
        return beltYPos;
    }

    /// <summary>
    /// Raises the belt by the given amount and stretches each "side" object. Because each call
    /// works from the current transforms, calling it twice raises and scales twice.
    /// </summary>
    public virtual void SetBeltAndBarsHeight(float _sideBarsRaisedY, float _barsScaleY)
    {
        sideBarsRaisedY = _sideBarsRaisedY;
        sideBarsScaleY = _barsScaleY;

        var visual = Utils.GetGameObjectChildren(gameObject, "visual");
        if (visual.Length == 0) return;

        var visualObj = visual[0];

        var belt = Utils.GetGameObjectChildren(visualObj, "belt");
        if (belt.Length != 0)
        {
            GameObject beltObj = belt[0];
            Vector3 beltPos = beltObj.transform.position;
            beltPos.y += _sideBarsRaisedY;
            beltYPos = beltPos.y;
            beltObj.transform.position = beltPos;
        }

        var sides = new List<GameObject>(Utils.GetGameObjectChildren(visualObj, "side"));

        for (int i = 0; i < sides.Count; i++)
        {
            GameObject sideObj = sides[i];
            Vector3 sidePos = sideObj.transform.position;
            Vector3 sideSca = sideObj.transform.localScale;

            // Scale and position are computed together so the side grows upward from its raised
            // base. A side of height scale 1 at y 0 with raise 0.5 and factor 2.5 ends at scale
            // 2.5 and y 0.5 + 1.5/2 = 1.25.
            var scaleY = sideSca.y * _barsScaleY;
            var posY = sidePos.y + _sideBarsRaisedY + (scaleY - sideSca.y) / 2;

            sidePos.y = posY;
            sideSca.y = scaleY;

            sideObj.transform.position = sidePos;
            sideObj.transform.localScale = sideSca;
        }
    }

    /// <summary>
    /// Ignored unless the machine is moving. It only records the item, and the item's placement on
    /// the path is left to the caller.
    /// </summary>
    public virtual void AddItem(Item itemToAdd)
    {
        if (mode != OperatingMode.moving) return;

        isEmpty = false;
        totalItemsInput += 1;
        ItemsIn.Add(itemToAdd);
    }

    /// <summary>
    /// Skips the mode check, snaps the item onto its path at its stored position, and activates it,
    /// since Item.Awake leaves items inactive.
    /// </summary>
    public virtual void AddItemRaw(Item itemToAdd)
    {
        isEmpty = false;
        totalItemsInput += 1;
        ItemsIn.Add(itemToAdd);

        SetItemInPath(itemToAdd);
        itemToAdd.gameObject.SetActive(true);
    }

    /// <summary>
    /// Builds one save record per held item with its name, path position, path index and entry
    /// point, in ItemsIn order.
    /// </summary>
    public virtual ItemsSaveData[] GetItemsIn()
    {
        var res = new ItemsSaveData[ItemsIn.Count];

        for (int i = 0; i < ItemsIn.Count; i++)
        {
            res[i] = new ItemsSaveData
            {
                ItemName = ItemsIn[i].itemName,
                pathPosition = ItemsIn[i].itemPathPosition,
                pathToFollowIndex = ItemsIn[i].pathToFollowIndex,
                entryPoint = ItemsIn[i].entryPoint
            };
        }

        return res;
    }

    /// <summary>
    /// Drops the item from this machine without pooling it, so it can be handed on while still
    /// alive.
    /// </summary>
    public virtual void RemoveItem(Item item)
    {
        ItemsIn.Remove(item);

        isEmpty = itemsInCount == 0;
    }

    /// <summary>
    /// Returns the item to the pool under its itemName, then drops it from the list and updates
    /// isEmpty.
    /// </summary>
    public virtual void DestroyItem(Item item)
    {
        itemsPool.Return(item.itemName, item);
        ItemsIn.Remove(item);

        isEmpty = itemsInCount == 0;
    }

    /// <summary>
    /// canTakeItem is cleared first, then items are pooled and ports cleared before the GameObject
    /// itself is destroyed.
    /// </summary>
    public virtual void DestroySelf()
    {
        canTakeItem = false;

        DestroyItemsIn();
        isEmpty = true;

        ClearAllPorts();

        Destroy(gameObject);
    }

    /// <summary>
    /// Leaves the machine stopped with no items, no ports and no directional arrows; ports come
    /// back only when SetConnectionsArray or RefreshAll runs again.
    /// </summary>
    public virtual void ResetAll()
    {
        mode = OperatingMode.stopped;

        DestroyItemsIn();

        ClearAllPorts();

        RemoveDirectionalArrows();
    }

    protected virtual void SetBuffer()
    {
        itemsPool = FindFirstObjectByType<ObjectPool>();
    }

    /// <summary>
    /// Positions at 0.98 or more snap to 1, the path end. The path point keeps the item's current
    /// height, and after the rotation is applied the item is set half its maxLenght behind that
    /// point along its new forward, so maxLenght 2 puts it 1 unit back.
    /// </summary>
    protected virtual void SetItemInPath(Item item)
    {
        if (pathsToFollowArray.Length <= item.pathToFollowIndex) return;

        if (item.itemPathPosition >= 0.98f) { item.itemPathPosition = 1; }

        pathsToFollowArray[item.pathToFollowIndex].Result(item.itemPathPosition, out var res, out var orien);

        res.y = item.position.y;
        item.rotation = orien;
        item.position = res - 0.5f * item.maxLenght * item.transform.forward;
    }

    /// <summary>
    /// distToMove is added to the clamped 0 to 1 path position, so it is a fraction of the whole
    /// path rather than world distance; placement then follows the same steps as SetItemInPath.
    /// </summary>
    protected virtual void MoveItem(int itemIndex, float distToMove)
    {
        var item = ItemsIn[itemIndex];

        if (pathsToFollowArray.Length <= item.pathToFollowIndex) return;

        item.itemPathPosition += distToMove;

        if (item.itemPathPosition >= 0.98f) { item.itemPathPosition = 1; }

        pathsToFollowArray[item.pathToFollowIndex].Result(
            item.itemPathPosition, 
            out var res, 
            out var orien);

        res.y = item.position.y;
        item.rotation = orien;
        item.position = res - 0.5f * item.maxLenght * item.transform.forward;
    }

    protected virtual void DestroyItemsIn()
    {
        // DestroyItem removes the item it is given, so the loop always takes index 0 until the
        // list is empty.
        while (ItemsIn.Count > 0)
        {
            DestroyItem(ItemsIn[0]);
        }

        ItemsIn.Clear();
    }

    /// <summary>
    /// Each non-null port is removed from the dictionary, disconnected and stripped of its static
    /// arrow, then both lists and the whole dictionary are cleared.
    /// </summary>
    protected virtual void ClearAllPorts() 
    {
        foreach (var iP in inputPoints) 
        {
            if (iP != null)
            {
                allConnectPoints.Remove(iP.gridPosition);
                iP.Disconnect();
                iP.ClearStaticArrow();
            }
        }
        inputPoints.Clear();

        foreach (var oP in outputPoints) 
        {
            if (oP != null)
            {
                allConnectPoints.Remove(oP.gridPosition);
                oP.Disconnect();
                oP.ClearStaticArrow();
            }
        }
        outputPoints.Clear();

        allConnectPoints.Clear();
    }

    public virtual void StartOperating()
    {
        // Arrows are removed only when starting from stopped. mode is set to moving before
        // RefreshAll, so the static arrows that SetConnectionsArray creates stay active.
        if (mode == OperatingMode.stopped) RemoveDirectionalArrows();

        mode = OperatingMode.moving;
        if (numbInputs > 0)
        {
            canTakeItem = true;
        }

        // Geometry and ports are rebuilt before SetPathToFollow, so the subclass builds its paths
        // from the current position.
        RefreshAll();

        SetPathToFollow();

        if (constructEffect != null)
        {
            constructEffect.StartConstructEffect();
        }

        // One sampling coroutine a machine, kept over stops and starts.
        if (speedSampler == null) speedSampler = StartCoroutine(CalculateSpeedTimed());
    }

    /// <summary>
    /// Items stay where they are, and the rate sampler started by StartOperating keeps running.
    /// </summary>
    public virtual void StopOperating()
    {
        mode = OperatingMode.stopped;
        canTakeItem = false;
    }

    /// <summary>
    /// ResetAll first sets the mode to stopped and clears ports, then the mode becomes visual and
    /// only directional arrows are placed.
    /// </summary>
    public virtual void VisualOnly()
    {
        ResetAll();

        mode = OperatingMode.visual;
        canTakeItem = false;
        RefreshGeometryData();
        SetVisualDirectionalArrows();
    }

    public virtual void RefreshAll()
    {
        RefreshGeometryData();
        SetConnectionsArray();
    }

    /// <summary>
    /// Grid position comes from the transform and minimum cell from the bounds, each rounded per
    /// axis. With worldCellSize 8, a position of (16,0,24) gives (2,0,3), and a bounds size of
    /// (16,h,8) gives a grid size of (2,0,1). The y size is always 0.
    /// </summary>
    public virtual void RefreshGeometryData()
    {
        Vector3 gridOffSetRelative = transform.position / worldCellSize;

        Vector3 gridMinOffSetRelative = bounds.min / worldCellSize;

        myMinGridPosition = new Vector3Int(Mathf.RoundToInt(gridMinOffSetRelative.x), Mathf.RoundToInt(gridMinOffSetRelative.y), Mathf.RoundToInt(gridMinOffSetRelative.z));

        myGridPosition = new Vector3Int(
            Mathf.RoundToInt(gridOffSetRelative.x),
            Mathf.RoundToInt(gridOffSetRelative.y),
            Mathf.RoundToInt(gridOffSetRelative.z));

        myTotalWorldSize = bounds.size;

        myTotalGridSize = new Vector3Int(
            Mathf.RoundToInt(myTotalWorldSize.x / worldCellSize),
            0,
            Mathf.RoundToInt(myTotalWorldSize.z / worldCellSize));
    }

    /// <summary>
    /// Throws if the Input or Output child counts differ from the configured counts. It then moves
    /// every port to beltYPos, registers each new port by grid position with its list index, and
    /// attaches an arrow prefab loaded from Resources that is hidden while stopped.
    /// </summary>
    protected virtual void SetConnectionsArray()
    {
        var Inputs = new List<GameObject>(Utils.GetGameObjectChildren(gameObject, "Input"));
        var Outputs = new List<GameObject>(Utils.GetGameObjectChildren(gameObject, "Output"));

        if (numbInputs <= 0 && numbOutputs <= 0) 
        {
            numbInputs = Inputs.Count;
            numbOutputs = Outputs.Count;
        }

        if (Inputs.Count != numbInputs || Outputs.Count != numbOutputs)
        {
            throw new Exception($"Needs exactly {numbInputs} inputs and {numbOutputs} outputs");
        }

        if (!isConveyorBelt)
        {
            // Non-belt machines take their item height from the first input, or from the first
            // output if there are no inputs.
            if (numbInputs > 0) beltYPos = Inputs[0].transform.position.y;
            else if (numbOutputs > 0) beltYPos = Outputs[0].transform.position.y;
        }

        ClearAllPorts();

        for (int i = 0; i < numbInputs; i++)
        {
            Vector3 Pos = Inputs[i].transform.position;
            Pos.y = beltYPos;
            Inputs[i].transform.position = Pos;

            var thePoint = new InputPoint(Inputs[i].transform, this);
            allConnectPoints[thePoint.gridPosition] = thePoint;
            thePoint.connectionReferenceIndex = i;
            inputPoints.Add(thePoint);

            var theArrow = Instantiate(Resources.Load("Prefabs/MiniArrowIn") as GameObject);
            if (mode == OperatingMode.stopped) theArrow.SetActive(false);
            thePoint.SetStaticArrow(theArrow);
        }

        for (int i = 0; i < numbOutputs; i++)
        {
            Vector3 Pos = Outputs[i].transform.position;
            Pos.y = beltYPos;
            Outputs[i].transform.position = Pos;

            var thePoint = new OutputPoint(Outputs[i].transform, this);
            allConnectPoints[thePoint.gridPosition] = thePoint;
            thePoint.connectionReferenceIndex = i;
            outputPoints.Add(thePoint);

            var theArrow = Instantiate(Resources.Load("Prefabs/MiniArrowOut") as GameObject);
            if (mode == OperatingMode.stopped) theArrow.SetActive(false);
            thePoint.SetStaticArrow(theArrow);
        }
    }

    /// <summary>
    /// The base ignores pathNumber. It accepts items only when the machine has inputs and holds
    /// fewer than maxItems, and stores the answer in canTakeItem.
    /// </summary>
    public virtual bool CanTakeItem(int pathNumber = -1)
    {
        canTakeItem = numbInputs > 0 && itemsInCount < maxItems;
        return canTakeItem;
    }

    /// <summary>
    /// Takes one pooled arrow per Input and Output child, parents it there with the child's pose,
    /// and records it so RemoveDirectionalArrows can return it.
    /// </summary>
    public virtual void SetVisualDirectionalArrows()
    {
        var Inputs = new List<GameObject>(Utils.GetGameObjectChildren(gameObject, "Input"));
        var Outputs = new List<GameObject>(Utils.GetGameObjectChildren(gameObject, "Output"));

        foreach (var inputGO in Inputs)
        {
            var arrow = arrowsBuffer.getArrow();

            //Get and Set arrow
            arrow.transform.parent = inputGO.transform;
            arrow.gameObject.transform.position = inputGO.transform.position;
            arrow.gameObject.transform.rotation = inputGO.transform.rotation;
            arrow.GetStarted(DirectionalArrow.ArrowMovingDirection.In);
            arrow.gameObject.name = "arrowInput";
            allDirectionalArrows.Add(arrow);
        }

        foreach (var outputGO in Outputs)
        {

            var arrow = arrowsBuffer.getArrow();

            //Get and Set arrow
            arrow.gameObject.transform.parent = outputGO.transform;
            arrow.gameObject.transform.position = outputGO.transform.position;
            arrow.gameObject.transform.rotation = outputGO.transform.rotation;
            arrow.GetStarted(DirectionalArrow.ArrowMovingDirection.Out);
            arrow.gameObject.name = "arrowOutput";
            allDirectionalArrows.Add(arrow);
        }
    }

    protected virtual void RemoveDirectionalArrows() 
    { 
        foreach (var arrow in allDirectionalArrows)
        {
            arrowsBuffer.retArrow(arrow);
        }
        allDirectionalArrows.Clear();
    }

    /// <summary>
    /// With tryAll, any own point that accepts the other point is enough. Otherwise only the point
    /// at the same grid position counts, and it must have the opposite type; a missing or null
    /// entry gives false.
    /// </summary>
    public virtual bool CanConnect(ConnectPointBase other, bool tryAll = false) 
    {
        if (tryAll)
        {
            foreach (var connectPoint in allConnectPoints)
            {
                if (connectPoint.Value != null && connectPoint.Value.CanConnectTo(other))
                    return true;
            }

            return false;
        }

        if (allConnectPoints.TryGetValue(other.gridPosition, out var opposite))
        {
            if (opposite == null) return false;
            return (other.myType == ConnectionType.input && opposite.myType == ConnectionType.output) ||
                (other.myType == ConnectionType.output && opposite.myType == ConnectionType.input);
        }
        else 
        {
            return false;
        }
    }

    /// <summary>
    /// Same lookup as CanConnect, but the connection is actually made through ConnectTo, and the
    /// first success stops the search.
    /// </summary>
    public virtual bool Connect(ConnectPointBase other, bool tryAll = false) 
    {
        if (tryAll)
        {
            foreach (var connectPoint in allConnectPoints)
            {
                if (connectPoint.Value != null && connectPoint.Value.ConnectTo(other))
                    return true;
            }

            return false;
        }

        if (allConnectPoints.TryGetValue(other.gridPosition, out var opposite))
        {
            if (opposite == null) return false;
            return opposite.ConnectTo(other);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The position must match a dictionary key exactly, and only input points take the item, with
    /// its current path position and path index.
    /// </summary>
    public virtual void ReceiveItemRawInputPosition(Item item, Vector3 inputPos)
    {
        if (allConnectPoints.TryGetValue(inputPos, out var target))
        {
            if (target.myType == ConnectionType.input)
            {
                var p = target as InputPoint;
                p?.AddItemRaw(item, item.itemPathPosition, item.pathToFollowIndex);
            }
        }
    }

    /// <summary>
    /// Looks up the four edge midpoints of a grid cell. Cell (2,0,3) is checked at (2,0,3.5),
    /// (2.5,0,3), (2.5,0,4) and (3,0,3.5).
    /// </summary>
    public virtual Dictionary<Vector3, ConnectPointBase> ConnectionsAtGridPosition(Vector3Int gridCellPosition) 
    {
        Dictionary<Vector3, ConnectPointBase> res = new Dictionary<Vector3, ConnectPointBase>();
        ConnectPointBase targetConnect = null;

        Vector3 targetPos = new Vector3(gridCellPosition.x, gridCellPosition.y, gridCellPosition.z + 0.5f);
        if (allConnectPoints.TryGetValue(targetPos, out targetConnect)) { res.Add(targetPos, targetConnect); }

        targetPos = new Vector3(gridCellPosition.x + 0.5f, gridCellPosition.y, gridCellPosition.z);
        if (allConnectPoints.TryGetValue(targetPos, out targetConnect)) { res.Add(targetPos, targetConnect); }

        targetPos = new Vector3(gridCellPosition.x + 0.5f, gridCellPosition.y, gridCellPosition.z + 1);
        if (allConnectPoints.TryGetValue(targetPos, out targetConnect)) { res.Add(targetPos, targetConnect); }

        targetPos = new Vector3(gridCellPosition.x + 1, gridCellPosition.y, gridCellPosition.z + 0.5f);
        if (allConnectPoints.TryGetValue(targetPos, out targetConnect)) { res.Add(targetPos, targetConnect); }
            
        return res;
    }

    /// <summary>
    /// Lists the cells of the footprint on the minimum y layer; a grid size of (2,0,1) from minimum
    /// (1,0,2) gives (1,0,2) and (2,0,2).
    /// </summary>
    public virtual List<Vector3Int> GetOccupiedGridCells()
    {
        var res = new List<Vector3Int>();

        for (int x = 0; x < myTotalGridSize.x; x++)
        {
            for (int z = 0; z < myTotalGridSize.z; z++)
            {
                Vector3Int cell = myMinGridPosition + new Vector3Int(x, 0, z);

                res.Add(cell);
            }
        }

        return res;
    }

    /// <summary>
    /// Returns the type a neighbour needs to match the point at this address: input for an output
    /// point, output for an input point, none for a null entry, and any when nothing is found or
    /// the type is neither.
    /// </summary>
    public virtual ConnectionType ExpectedConnectionType(Vector3 connGridAddress) 
    {
        if (allConnectPoints.TryGetValue(connGridAddress, out var other)) 
        {
            if (other == null) return ConnectionType.none;

            if (other.myType == ConnectionType.output) return ConnectionType.input;
            else if (other.myType == ConnectionType.input) return ConnectionType.output;
        }

        return ConnectionType.any;
    }
}
