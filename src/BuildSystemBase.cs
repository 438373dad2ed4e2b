using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Joins FactoryManager, PathFinder, BufferPreBuildConveys, SelectionCell and ArrowsBuffer into the
/// game: construct mode with a preview, belts drawn by dragging, destruction mode, save and load.
/// </summary>
public class BuildSystemBase : MonoBehaviour
{
    [SerializeField] public Grid grid;
    [SerializeField] public LayerMask floorLayerMask;
    [SerializeField] public float worldCellSize = 8f;
    [SerializeField] private GameObject floor;

    [Header("Prefabs")]
    // Slot number to machine; a slot holding a belt draws belts.
    [SerializeField] private MachineBase[] hotbar;
    // Belts by layout, each named after its code (e.g. "simpleNONI").
    [SerializeField] private MachineBase[] beltPrefabs;
    [SerializeField] private SelectionCell selectionCellPrefab;

    private FactoryManager factoryManager;
    private PathFinder pathFinder;

    private bool constructMode;
    private bool destructionMode;
    private bool overlapConveyors;
    private bool showDebug;
    private int selectedSlot = -1;
    private int rotationSteps;

    private bool mouseOnGrid;
    private Vector3 mouseCell;
    private bool holding;
    private Vector3 holdStart;

    private MachineBase preview;
    private SelectionCell selectionCell;
    // The belts a drag would place: cell, layout code and facing.
    private List<(Vector3Int cell, string layout, int facing)> beltPlan = new();

    public bool active => constructMode || destructionMode;
    public Vector3Int minGridBound => factoryManager.minGridBound;
    public Vector3Int maxGridBound => factoryManager.maxGridBound;

    private void Awake()
    {
        if (grid == null) grid = GetComponent<Grid>();
        factoryManager = new FactoryManager(Utils.getBounds(floor), worldCellSize);
        pathFinder = new PathFinder(factoryManager);
    }

    #region Input

    public void OnConstructModeToggle()
    {
        constructMode = !constructMode;
        destructionMode = false;
        holding = false;
        RefreshPreview();
    }

    public void OnDestructionModeToggle()
    {
        destructionMode = !destructionMode;
        constructMode = false;
        holding = false;
        RefreshPreview();
    }

    public void OnSelectItem(int _slot)
    {
        selectedSlot = _slot;
        RefreshPreview();
    }

    public void OnOverlapConveyors(bool _overlap)
    {
        overlapConveyors = _overlap;
    }

    public void OnRotatePlacement(int _direction)
    {
        rotationSteps = (rotationSteps + _direction + 4) % 4;
        MovePreview();
    }

    public void OnMouseEnteredGrid()
    {
        if (mouseOnGrid) return;
        mouseOnGrid = true;
        RefreshPreview();
    }

    public void OnMouseLeaveGrid()
    {
        if (!mouseOnGrid) return;
        mouseOnGrid = false;
        RefreshPreview();
    }

    public void OnChangeMouseGridPosition(Vector3 _cellWorldPosition)
    {
        mouseCell = _cellWorldPosition;
        MovePreview();
        if (holding && constructMode && SelectedPrefab() is MachineConveyorBelt) PlanBelts();
    }

    public void OnStartHoldingSelection(Vector3 _cellWorldPosition)
    {
        holding = true;
        holdStart = _cellWorldPosition;
        if (!constructMode || !mouseOnGrid || SelectedPrefab() == null) return;

        if (SelectedPrefab() is MachineConveyorBelt) PlanBelts();
        else Place(SelectedPrefab(), CellOf(_cellWorldPosition), rotationSteps);
    }

    public void OnStopHoldingSelection()
    {
        if (!holding) return;
        holding = false;

        if (destructionMode)
        {
            DestroySelection(CellOf(holdStart), CellOf(mouseCell));
        }
        else if (constructMode && SelectedPrefab() is MachineConveyorBelt)
        {
            PlanBelts();
            PlaceBelts();
        }
    }

    public void ToggleDebug()
    {
        showDebug = !showDebug;
        if (!showDebug) return;

        foreach (var cell in factoryManager.gridOccupancy.Where(c => c.Value.machineInCell != null))
        {
            var ports = string.Join(" ", cell.Value.connections.Select(c => $"{c.Value.myType}@{c.Key}{(c.Value.connectedTo != null ? " linked" : "")}"));
            Debug.Log($"Cell {cell.Key}: {cell.Value.machineInCell.name} {ports}");
        }
    }

    #endregion

    #region Placing

    private MachineBase SelectedPrefab()
    {
        return hotbar != null && selectedSlot >= 0 && selectedSlot < hotbar.Length ? hotbar[selectedSlot] : null;
    }

    private Vector3Int CellOf(Vector3 _worldPosition) => Utils.WorldToGridCell(_worldPosition, worldCellSize);

    // The pivot sits at the cell corner of the unturned machine, so a turn moves it to the corner
    // FactoryManager takes off again as its offset correction.
    private Vector3 PlacementPosition(Vector3Int _cell, int _steps)
    {
        Vector3 offset = new Vector3(_steps == 2 || _steps == 3 ? 1 : 0, 0, _steps == 1 || _steps == 2 ? 1 : 0);
        return Utils.GridCellToWorld(_cell, worldCellSize) + offset * worldCellSize;
    }

    private void RefreshPreview()
    {
        if (preview != null) Destroy(preview.gameObject);
        preview = null;
        if (selectionCell != null) Destroy(selectionCell.gameObject);
        selectionCell = null;
        BufferPreBuildConveys.Instance.RecallAllPreBuildConvey();

        if (!mouseOnGrid || !active) return;

        if (constructMode && SelectedPrefab() != null && !holding)
        {
            preview = Instantiate(SelectedPrefab());
            preview.VisualOnly();
        }
        MovePreview();
    }

    private void MovePreview()
    {
        if (!mouseOnGrid || !active) return;
        Vector3Int cell = CellOf(mouseCell);

        if (preview != null)
        {
            preview.transform.position = PlacementPosition(cell, rotationSteps);
            preview.transform.rotation = Quaternion.Euler(0, 90 * rotationSteps, 0);
        }

        // A new marker each time, since SelectionCell keeps the arrows it is given.
        if (selectionCell != null) Destroy(selectionCell.gameObject);
        selectionCell = Instantiate(selectionCellPrefab, Utils.GridCellToWorld(cell, worldCellSize), Quaternion.identity);
        selectionCell.SetIndicators(factoryManager.RefreshInputOutputAtGridPosition(cell).cellInputOutput);
    }

    /// <summary>
    /// Started before FactoryManager places and links it, since starting rebuilds the ports.
    /// </summary>
    private MachineBase Place(MachineBase _prefab, Vector3Int _cell, int _steps)
    {
        var machine = Instantiate(_prefab, PlacementPosition(_cell, _steps), Quaternion.Euler(0, 90 * _steps, 0));
        machine.StartOperating();
        factoryManager.PlaceItemInGrid(machine, out PlacementResult result, overlapConveyors);

        if (!result.canBePlaced)
        {
            Debug.Log($"Cannot place {_prefab.name} at {_cell}: out of grid {result.outOfGrid}, occupied {result.positionsAlreadyOccupied}, incompatible connections {result.incompatibleConnections}");
            machine.DestroySelf();
            return null;
        }
        return machine;
    }

    #endregion

    #region Belts

    // Sides in the order of the layout codes: top (+z), right (+x), bottom (-z), left (-x).
    private static readonly Vector3Int[] sideSteps = { new(0, 0, 1), new(1, 0, 0), new(0, 0, -1), new(-1, 0, 0) };

    private void PlanBelts()
    {
        BufferPreBuildConveys.Instance.RecallAllPreBuildConvey();
        beltPlan.Clear();
        if (preview != null) Destroy(preview.gameObject);
        preview = null;

        Vector3Int start = CellOf(holdStart);
        Vector3Int end = CellOf(mouseCell);
        var route = new List<Vector3Int> { start };
        if (start != end)
        {
            // A search that grows too big throws: that is no route.
            try
            {
                pathFinder.findPathQuickSearch(start, end, 1, -1, overlapConveyors);
            }
            catch (Exception)
            {
                pathFinder.finalPath.Clear();
            }
            route = Enumerable.Reverse(pathFinder.finalPath).ToList();
        }

        for (int i = 0; i < route.Count; i++)
        {
            // What the cell already has: belts there and ports of machines next to it.
            var sides = factoryManager.GetConnsAtGridCell(route[i]);
            int inSide = i > 0 ? Array.IndexOf(sideSteps, route[i - 1] - route[i]) : Array.IndexOf(sides, ConnectionType.input);
            int outSide = i < route.Count - 1 ? Array.IndexOf(sideSteps, route[i + 1] - route[i]) : Array.IndexOf(sides, ConnectionType.output);
            // An end with nothing to meet goes straight on.
            if (inSide < 0 && outSide >= 0) inSide = (outSide + 2) % 4;
            if (outSide < 0 && inSide >= 0) outSide = (inSide + 2) % 4;
            if (inSide < 0 || inSide == outSide) continue;

            sides[inSide] = ConnectionType.input;
            sides[outSide] = ConnectionType.output;
            var layout = (sides[0], sides[1], sides[2], sides[3]);
            string code = string.Concat(sides.Select(s => s == ConnectionType.input ? "I" : s == ConnectionType.output ? "O" : "N"));

            var shown = BufferPreBuildConveys.Instance.GetPreBuildConvey(layout, out int facing);
            if (shown == null) continue;

            shown.transform.position = PlacementPosition(route[i], facing);
            shown.SetActive(true);
            beltPlan.Add((route[i], code, facing));
        }
    }

    private void PlaceBelts()
    {
        BufferPreBuildConveys.Instance.RecallAllPreBuildConvey();

        foreach (var (cell, code, facing) in beltPlan)
        {
            // The prefab's own code is the layout turned back by its facing.
            string baseCode = code.Substring(facing) + code.Substring(0, facing);
            var prefab = beltPrefabs.FirstOrDefault(b => b.name.EndsWith(baseCode));
            if (prefab == null) continue;

            // Over a belt (with the overlap modifier) the new layout replaces it.
            Place(prefab, cell, facing);
        }
        beltPlan.Clear();
        RefreshPreview();
    }

    #endregion

    private void DestroySelection(Vector3Int _from, Vector3Int _to)
    {
        var cells = new List<Vector3>();
        for (int x = Math.Min(_from.x, _to.x); x <= Math.Max(_from.x, _to.x); x++)
        {
            for (int z = Math.Min(_from.z, _to.z); z <= Math.Max(_from.z, _to.z); z++)
            {
                cells.Add(Utils.GridCellToWorld(new Vector3Int(x, 0, z), worldCellSize));
            }
        }
        factoryManager.ClearWorldCellsSelection(cells.ToArray());
        RefreshPreview();
    }

    #region Save and load

    public void Save(ref SceneSaveData _data)
    {
        _data.Machines = factoryManager.GetMachinesDataToSave();
    }

    public void Load(SceneSaveData _data)
    {
        factoryManager.CleanFactory();
        if (_data.Machines == null) return;

        foreach (var saved in _data.Machines)
        {
            var prefab = hotbar.Concat(beltPrefabs).FirstOrDefault(p => p != null && p.uniqueName == saved.MachineName);
            if (prefab == null) continue;

            var machine = Instantiate(prefab, saved.placementPosition + saved.placementOffSet, saved.placementRotation);
            machine.speed = saved.speed;
            machine.StartOperating();
            factoryManager.PlaceItemInGrid(machine);

            foreach (var savedItem in saved.ItemsIn ?? new ItemsSaveData[0])
            {
                var item = ObjectPool.Instance.Get<Item>(savedItem.ItemName);
                item.itemPathPosition = savedItem.pathPosition;
                item.pathToFollowIndex = savedItem.pathToFollowIndex;
                machine.ReceiveItemRawInputPosition(item, savedItem.entryPoint);
                // An item no input of the machine takes goes back to the pool.
                if (!machine.ItemsIn.Contains(item)) ObjectPool.Instance.Return(item.itemName, item);
            }
        }
    }

    #endregion
}
