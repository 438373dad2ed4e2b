using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

/*
 * This is responsible for storing and providing information about each occupied "location":
 * GridCell - cell directly divided by its world position value
 * ConnPoint - space where two grid cells exist in a linking point (at whole point between two grid cell points)
 * 
 * This manages both DATA and CONNECTIVITY
 * */

public class FactoryManager
{
    //////////// INITIALISATION
    private float worldCellSize;

    public Vector3 minWorldBound { get; private set; } = Vector3.one;
    public Vector3 maxWorldBound { get; private set; } = Vector3.one;
    public Vector3Int minGridBound { get; private set; } = Vector3Int.one;
    public Vector3Int maxGridBound { get; private set; } = Vector3Int.one;

    public Dictionary<Vector3Int, CellProperties> gridOccupancy = new Dictionary<Vector3Int, CellProperties>();
    public Dictionary<Vector3, ConnPointProperties> connsOccupancy = new Dictionary<Vector3, ConnPointProperties>();

    // All constructed items Data
    public List<ConstructableMachines> constructedMachines = new List<ConstructableMachines>();

    //Grid Size
    private Vector3Int gridSize = Vector3Int.one;

    ////////// Initialise Grid State Manager
    public FactoryManager(Bounds _gridBounds, float _worldCellSize)
    {
        worldCellSize = _worldCellSize;

        // calculates min, and max bounds in world position
        minWorldBound = _gridBounds.min;
        // The max bound is pulled in by one cell on x and z so it names the last cell's origin
        // rather than the far edge; e.g. bounds 0..10 with cell size 1 give a max cell corner at
        // 9.
        maxWorldBound = _gridBounds.max - new Vector3(worldCellSize, 0, worldCellSize);
        //converts world position of the bounds to grid cells
        minGridBound = Utils.WorldToGridCell(minWorldBound, worldCellSize);
        maxGridBound = Utils.WorldToGridCell(maxWorldBound, worldCellSize);
        //calculate total grid size
        gridSize.x = maxGridBound.x - minGridBound.x;
        // The grid is flat: only x and z are used for placement, so y is fixed at one layer.
        gridSize.y = 1;
        gridSize.z = maxGridBound.z - minGridBound.z;
    }

    //to get the game object based on the cell it is located to
    public bool GetMachineGridPos(Vector3Int gridPos, out MachineBase machine)
    {
        //check if the position was taken in the occupied places
        CellProperties mi;
        // A cell entry can exist with no machine (created by connection lookups), so presence in
        // the dictionary alone does not mean occupied.
        if (gridOccupancy.TryGetValue(gridPos, out mi))
        {
            if (mi.machineInCell != null)
            {
                machine = mi.machineInCell;
                return true;
            }
        }

        machine = null;
        return false;
    }

    /////////// CONNECTIONS MANAGEMENT
    // all possibilities to manage metadata about each gridPosition and their connections information
    // 
    /// To check for:
    // - check if gridPosition is available
    // To manage:
    // - Cell management ( CRUD)
    // - ConnPoint management ( CRUR )

    public bool IsGridPosFree(Vector3Int _gridPos, bool _ignoreBelt = false)
    {
        CellProperties cp;
        if (gridOccupancy.TryGetValue(_gridPos, out cp))
        {
            if (!cp.isFree)
            {
                // With _ignoreBelt, a belt-occupied cell counts as free so a machine or belt can
                // be placed over it.
                if (_ignoreBelt && cp.isBelt)
                {
                    return true;
                }
                return false;
            }
        }

        // Cells never recorded in gridOccupancy are free.
        return true;
    }

    public CellProperties RefreshInputOutputAtGridPosition(Vector3Int _gridPos)
    {
        CellProperties cp;
        //check the occupied cells to see if the gridTaken position exist in the occupied cells
        if (gridOccupancy.TryGetValue(_gridPos, out cp))
        {
            // CellProperties is written back into the dictionary after changing it, so it is
            // treated as a value copy here.
            cp.cellInputOutput = SetInputOutputAtGridPosition(_gridPos);
            gridOccupancy[_gridPos] = cp;
        } else
        {
            //if the gridTaken isn't in the occupied cells, add it to the occupied cells
            cp = new CellProperties(_gridPos, Utils.GridCellToWorld(_gridPos, worldCellSize));
            cp.cellInputOutput = SetInputOutputAtGridPosition(_gridPos);
            gridOccupancy.Add(_gridPos, cp);
        }

        return cp;
    }

    public void CleanFactory ()
    {
        // Keys are copied to an array first because DestroyMachine removes entries from
        // gridOccupancy during the loop.
        foreach (Vector3Int cellPos in gridOccupancy.Keys.ToArray())
        {
            CellProperties CP;
            // A multi-cell machine removes all its cells on the first hit, so later keys may
            // already be gone; the lookup skips those.
            if (gridOccupancy.TryGetValue(cellPos, out CP))
            {
                if (CP.machineInCell != null)
                {
                    DestroyMachine(CP.machineInCell);
                }
            }
        }
    }

    //to retrieve connections placed at a selected grid position in the DICTIONARY ( conns occupied ) and return them as a temp DICTIONARY
    public Dictionary<Vector3, ConnPointProperties> ConnectionsAtGridPosition(Vector3Int _gridPos)
    {
        //create a new DICTIONARY variable
        Dictionary<Vector3, ConnPointProperties> tempConnsToReturn = new Dictionary<Vector3, ConnPointProperties>();
        // Connection points sit on cell edges: bottom at (x+0.5, z), top at (x+0.5, z+1), left at
        // (x, z+0.5), right at (x+1, z+0.5).
        ConnPointProperties tempCon = new ConnPointProperties();

        //Convert grid position to world space and offset to get the corners
        Vector3 cornerPosition = new Vector3(_gridPos.x + 0.5f, _gridPos.y, _gridPos.z);
        //Check if the CELL bottom connection position at the grid position exists in the connSourceOccupied.
        if (connsOccupancy.TryGetValue(cornerPosition, out tempCon))
        {
            tempConnsToReturn.Add(cornerPosition, tempCon);
        }
        // top coner conn point (conn object can be placed at this position)
        cornerPosition += new Vector3(0f, 0f, 1f);
        if (connsOccupancy.TryGetValue(cornerPosition, out tempCon))
        {
            tempConnsToReturn.Add(cornerPosition, tempCon);
        }
        // left coner conn point (conn object can be placed at this position)
        cornerPosition = new Vector3(_gridPos.x, _gridPos.y, _gridPos.z + 0.5f);
        if (connsOccupancy.TryGetValue(cornerPosition, out tempCon))
        {
            tempConnsToReturn.Add(cornerPosition, tempCon);
        }
        // right coner conn point (conn object can be placed at this position)
        cornerPosition += new Vector3(1, 0, 0);
        if (connsOccupancy.TryGetValue(cornerPosition, out tempCon))
        {
            tempConnsToReturn.Add(cornerPosition, tempCon);
        }

        return tempConnsToReturn;
    }

    // get the connections of the gridCell for item rotation purpose (map them together)
    public CellInputOutput GetInputOutputAtGridPosition(Vector3Int _gridPos)
    {
        CellProperties cp;
        //if the grid position exists, return the grid's connection
        if (gridOccupancy.TryGetValue(_gridPos, out cp))
        {
            return cp.cellInputOutput;
        }

        //if the grid position doesn't exist, create a new grid with that grid position and return the grid's connection
        cp = new CellProperties(_gridPos, Utils.GridCellToWorld(_gridPos, worldCellSize));
        cp.cellInputOutput = SetInputOutputAtGridPosition(_gridPos);
        gridOccupancy.Add(_gridPos, cp);

        return cp.cellInputOutput;
    }

    // get the connections of the gridCell for item rotation purpose (map them together)
    public CellInputOutput SetInputOutputAtGridPosition(Vector3Int _gridPos)
    {
        CellInputOutput cellInputOutput = default;
        ConnPointProperties tempCon = new ConnPointProperties();

        //Convert grid position to world space and offset to get the corners
        Vector3 cornerPosition = new Vector3(_gridPos.x + 0.5f, _gridPos.y, _gridPos.z);
        if (connsOccupancy.TryGetValue(cornerPosition, out tempCon))
        {
            // Flow along +z through the bottom edge enters the cell, so it is an input; the same
            // +z flow at the top edge leaves it, so it is an output. The 0.1 threshold tolerates
            // float noise in the direction vectors.
            if (tempCon.inputFlowDirection.z > 0.1f || tempCon.outputFlowDirection.z > 0.1f)
            {
                cellInputOutput.bottom = ConnectionType.input;
            } else if (tempCon.inputFlowDirection.z < -0.1f || tempCon.outputFlowDirection.z < -0.1f)
            {
                cellInputOutput.bottom = ConnectionType.output;
            }            
        }
        // top coner conn point (conn object can be placed at this position)
        cornerPosition += new Vector3(0f, 0f, 1f);
        if (connsOccupancy.TryGetValue(cornerPosition, out tempCon))
        {
            if (tempCon.inputFlowDirection.z > 0.1f || tempCon.outputFlowDirection.z > 0.1f)
            {
                cellInputOutput.top = ConnectionType.output;
            }
            else if (tempCon.inputFlowDirection.z < -0.1f || tempCon.outputFlowDirection.z < -0.1f)
            {
                cellInputOutput.top = ConnectionType.input;
            }
        }
        // left coner conn point (conn object can be placed at this position)
        cornerPosition = new Vector3(_gridPos.x, _gridPos.y, _gridPos.z + 0.5f);
        if (connsOccupancy.TryGetValue(cornerPosition, out tempCon))
        {
            // Same rule on x: +x flow enters through the left edge and leaves through the right
            // edge.
            if (tempCon.inputFlowDirection.x > 0.1f || tempCon.outputFlowDirection.x > 0.1f)
            {
                cellInputOutput.left = ConnectionType.input;
            }
            else if (tempCon.inputFlowDirection.x < -0.1f || tempCon.outputFlowDirection.x < -0.1f)
            {
                cellInputOutput.left = ConnectionType.output;
            }
        }
        // right coner conn point (conn object can be placed at this position)
        cornerPosition += new Vector3(1, 0, 0);
        if (connsOccupancy.TryGetValue(cornerPosition, out tempCon))
        {
            if (tempCon.inputFlowDirection.x > 0.1f || tempCon.outputFlowDirection.x > 0.1f)
            {
                cellInputOutput.right = ConnectionType.output;
            }
            else if (tempCon.inputFlowDirection.x < -0.1f || tempCon.outputFlowDirection.x < -0.1f)
            {
                cellInputOutput.right = ConnectionType.input;
            }
        }

        return cellInputOutput;
    }

    //item could be a belt or a machine
    public void DestroyMachine(MachineBase _item)
    {
        // this will have to disconnect and allow connections around to be re-detected
        if (_item != null)
        {
            // Collect every cell holding this machine first, so a multi-cell machine is fully
            // cleared after destruction.
            HashSet<Vector3Int> allGridPositions = new();
            foreach (var entry in gridOccupancy)
            {
                if (entry.Value.machineInCell == _item)
                {
                    allGridPositions.Add(entry.Key);
                    // disconnect the connections
                    foreach (KeyValuePair<Vector3, ConnectPointBase> connections in entry.Value.machineInCell.ConnectionsAtGridPosition(entry.Key))
                    {
                        //disconnect links
                        if (connections.Value != null)
                        {
                            // grab the connection data in connection DICTIONARY
                            if (connsOccupancy.TryGetValue(connections.Value.gridPosition, out ConnPointProperties tempConnProp))
                            {
                                if (connections.Value.myType == ConnectionType.input)
                                {
                                    //disconnect from all connections
                                    if (tempConnProp.inputPoint != null)
                                    {
                                        // Disconnect is told false, and the stored point is
                                        // cleared, so the neighbour's connector stays registered
                                        // at the shared connection point.
                                        tempConnProp.inputPoint.Disconnect(false);
                                        tempConnProp.inputPoint = default;
                                    }
                                }
                                else if (connections.Value.myType == ConnectionType.output)
                                {
                                    //disconnect from all connections
                                    if (tempConnProp.outputPoint != null)
                                    {
                                        tempConnProp.outputPoint.Disconnect(false);
                                        tempConnProp.outputPoint = default;
                                    }
                                }

                                //rewrite on the temporary Dictionary
                                connsOccupancy[connections.Value.gridPosition] = tempConnProp;
                            }
                        }
                    }
                }
            }

            // The machine is destroyed before its records are removed; constructedMachines is
            // matched by grid address, so an entry whose address lies in one of the machine's
            // cells is dropped.
            _item.DestroySelf();
            //remove the item from construction data
            constructedMachines.RemoveAll(ci => allGridPositions.Contains(ci.gridAddress));
            foreach (var gridPos in allGridPositions)
            {
                gridOccupancy.Remove(gridPos);
            }
        }
    }

    public void DestroyMachine(Vector3 _placementPosition)
    {
        Vector3Int gridPos = Utils.WorldToGridCell(_placementPosition, worldCellSize);
        CellProperties cp;
        if (gridOccupancy.TryGetValue(gridPos, out cp))
        {
            if (cp.machineInCell != null)
            {
                DestroyMachine(cp.machineInCell);
            }

            // The cell entry is removed even when it holds no machine, clearing leftover
            // connection-only entries.
            gridOccupancy.Remove(gridPos);
        }

    }

    ////////// Setting items on the grid
    public void PlaceItemInGrid(List<CellProperties> cellsTaken, MachineBase _newMachine, bool _ignoreBelts = true)
    {
        //set gridTaken
        //setting settings for every cellsTakent
        foreach (CellProperties CP in cellsTaken)
        {
            //check if the cell is free or not
            if (CP.isFree && CP.toOccupy)
            {
                Vector3Int gridPos = CP.gridAddress;
                CellProperties tempCp;
                if (!gridOccupancy.TryGetValue(gridPos, out tempCp))
                {
                    tempCp = CP;
                }
                else
                {
                    // cell is already occupied. If it has a machine that isn't a belt being ignored, throw
                    if (tempCp.machineInCell != null)
                    {
                        // Only a belt may be replaced, and only when belts are ignored; anything
                        // else throws and leaves earlier cells of this placement already written.
                        if (!_ignoreBelts || !tempCp.isBelt)
                        {
                            throw new Exception("cell already occupied");
                        }
                        // remove already existing belt
                        DestroyMachine(tempCp.machineInCell);
                    }
                }

                //set cell settings
                tempCp.isFree = false;
                // tempCp may be the caller's CP (new cell) or the stored entry, and is stored back
                // below either way.
                tempCp.machineInCell = _newMachine;
                tempCp.isBelt = _newMachine.isConveyorBelt;
                //retrieve and fill list of connections taken for the Cell
                tempCp.connections = _newMachine.ConnectionsAtGridPosition(gridPos);
                //store cell occupied in dictionary field
                gridOccupancy[gridPos] = tempCp;
                //check conns taken, retrieve them and store them in the connection occupied dictionary field
                foreach ( var con in tempCp.connections)
                {
                    // Registering each connector links it to any opposite connector already at
                    // that point.
                    PlaceConnection(con.Key, con.Value);
                }
            }
        }
        
        //store constructual information in list of constructedCell
        Vector3 offSetCorrection = Vector3.zero;
        float rotation = _newMachine.transform.rotation.eulerAngles.y;
        // Rotation changes which corner the pivot sits at; the offset moves back to the root
        // corner. E.g. yaw 180 gives offset (1,0,1) times cell size, so a pivot at (5,0,5) with
        // cell size 1 maps to root (4,0,4).
        if (rotation > 45 && rotation < 135)
        {
            offSetCorrection.z = 1;
        }
        else if (rotation >= 135 && rotation < 225)
        {
            offSetCorrection.z = 1;
            offSetCorrection.x = 1;
        }
        else if (rotation >= 225 && rotation < 315)
        {
            offSetCorrection.x = 1;
        }

        offSetCorrection *= worldCellSize;

        Vector3 rootPositionCorrection = _newMachine.transform.position - offSetCorrection;
        Vector3Int gridPosCorrection = Utils.WorldToGridCell(rootPositionCorrection, worldCellSize);

        ConstructableMachineData constructableData = new ConstructableMachineData()
        {
            MachineName = _newMachine.uniqueName,
            Size = _newMachine.myTotalGridSize,
            ItemPrefab = _newMachine.gameObject,
            UniqueID = _newMachine.gameObject.GetHashCode()
        };

        ConstructableMachines temp = new ConstructableMachines(gridPosCorrection, rootPositionCorrection, offSetCorrection, _newMachine.transform.rotation, constructableData);
        // worldPosition substract by offset to account for pivot margin of error - dont forget to do the same with saved data
        constructedMachines.Add(temp);
        //change game object name
        _newMachine.gameObject.name = _newMachine.gameObject.name + string.Format("({0},{1})", gridPosCorrection.x, gridPosCorrection.z);
    }

    //main PlaceItemInGrid method - Runs places, which runs all other methods
    public void PlaceItemInGrid(MachineBase _newMachine, out PlacementResult plResult, bool _ignoreBelts = true, bool _forcePlacement = false)
    {
        //get information about the project
        List<CellProperties> cellsToOccupy = GetGridCellsToOccupy(_newMachine, out plResult, _ignoreBelts);

        // no matter the result, you can place an object
        if (plResult.canBePlaced || _forcePlacement)
        {
            // if the object T was placed even though it shouldn't have (force), correct the canBePlaced to true
            plResult.canBePlaced = true;
            PlaceItemInGrid(cellsToOccupy, _newMachine, _ignoreBelts);
        }
    }

    //just for the loading purpose
    public void PlaceItemInGrid(MachineBase _newMachine)
    {
        // Loading skips every bound, occupancy and connection check.
        List<CellProperties> cellsToOccupy = GetGridCellsToOccupy(_newMachine);
        PlaceItemInGrid(cellsToOccupy, _newMachine, true);
    }

    //simple checks to make sure the running code above is useful
    public bool CheckIfBelt(Vector3Int _gridPos)
    {
        return (gridOccupancy.TryGetValue(_gridPos, out CellProperties CP) && CP.machineInCell != null && CP.isBelt);
    }
    /////////// Set Connections (full function)
    /// set new connections on gridOccupancy cells AND on connsOccupancy cells (interactions between them)
    public void PlaceConnection(Vector3 connectionPos, ConnectPointBase connectorToPlace)
    {
        //check if the conn exist first, if it does, add the connector in the existing connection
        if (connsOccupancy.TryGetValue(connectionPos, out ConnPointProperties connPropTemp))
        {
            if (connectorToPlace != null)
            {
                // A point holds at most one input and one output; placing one links it to the
                // opposite one already there.
                if (connectorToPlace.myType == ConnectionType.input)

                {
                    connPropTemp.inputPoint = (InputPoint)connectorToPlace;
                    if (connPropTemp.outputPoint != null)
                    {
                        // Placing a second connector of the same type overwrites the first without
                        // disconnecting it.
                        connPropTemp.outputPoint.ConnectTo(connectorToPlace, false);
                    }
                }
                else if (connectorToPlace.myType == ConnectionType.output)
                {
                    connPropTemp.outputPoint = (OutputPoint)connectorToPlace;
                    if (connPropTemp.inputPoint != null)
                    {
                        connPropTemp.inputPoint.ConnectTo(connectorToPlace, false);
                    }
                }

                //overwrite conns taken dictionary
                connsOccupancy[connectionPos] = connPropTemp;
            }
        }
        //else, just create a new conn and add the connector in the connStordOccupied
        else
        {
            ConnPointProperties tempConnProp = default;
            tempConnProp.gridAddress = connectionPos;
            if (connectorToPlace != null)
            {
                tempConnProp.worldPosition = connectorToPlace.position;
                if (connectorToPlace.myType == ConnectionType.input)
                {
                    tempConnProp.inputPoint = (InputPoint)connectorToPlace;
                }
                else if (connectorToPlace.myType == ConnectionType.output)
                {
                    tempConnProp.outputPoint = (OutputPoint)connectorToPlace;
                }
            }
            //overwrite conns taken dictionary
            connsOccupancy[connectionPos] = tempConnProp;
        }
    }

    /////////// Cell data Gathering

    //each PLACE FUNCTIONS need to acquire data about the grid to know:
    // - what it's taking up
    // - what are the type of connection around the cell it's taking up
    //the top function that retrieve grid data about the object and the grid itself
    // returns a list of all the gridCell objects it's taking up with additional data about each grid cell when added up with the building
    public List<CellProperties> GetGridCellsToOccupy(MachineBase objectToPlace)
    {
        // RefreshAll runs first so the occupied cells and connectors reflect the machine's current
        // position and rotation.
        objectToPlace.RefreshAll();

        List<CellProperties> cellsToOccupy = new List<CellProperties>();
        foreach (Vector3Int cellPosition in objectToPlace.GetOccupiedGridCells())
        {
            CellProperties CP = new CellProperties(cellPosition, Utils.GridCellToWorld(cellPosition, worldCellSize));
            CP.toOccupy = true;
            cellsToOccupy.Add(CP);
        }

        return cellsToOccupy;
    }

    public List<CellProperties> GetGridCellsToOccupy(MachineBase objectToPlace, out PlacementResult placementResult, bool _ignoreBelts = false)
    {
        placementResult = default;
        placementResult.canBePlaced = true;
        objectToPlace.RefreshAll();

        //SMART-GATHERING---------
        List<CellProperties> cellsToOccupy = new List<CellProperties>();
        ///here we're using a list of cell to occupy and the PLACEMENT RESULT struct to retrieve the information and return that object list and the struct

        //calculate min and maxes
        List<Vector3Int> cellPositionsTaken = objectToPlace.GetOccupiedGridCells();

        // minY/maxY track z, since the grid is laid out on x and z.
        int minX = int.MaxValue;
        int maxX = int.MinValue;
        int minY = int.MaxValue;
        int maxY = int.MinValue;

        foreach (Vector3Int cellPosition in cellPositionsTaken)
        {
            minX = Math.Min(minX, cellPosition.x);
            maxX = Math.Max(maxX, cellPosition.x);
            minY = Math.Min(minY, cellPosition.z);
            maxY = Math.Max(maxY, cellPosition.z);

            // check if out of bound
            if (cellPosition.x < minGridBound.x || cellPosition.x > maxGridBound.x || cellPosition.z < minGridBound.z || cellPosition.z > maxGridBound.z)
            {
                placementResult.canBePlaced = false;
                placementResult.outOfGrid += 1;
            }

            //SMART-GATHERING---------
            ///here, for a determined position taken by the machine we're placing, we're checking for cellProperties and return it
            //normally we would just add the position to the list of occupied cell, but we also want to check the state of the occupation of that cell
            CellProperties cp;
            //set each cellPositionTaken; with _ignoreBelts a belt cell is taken as a new one, and
            //PlaceItemInGrid replaces the belt
            if (gridOccupancy.TryGetValue(cellPosition, out CellProperties cellAvailable) && !(_ignoreBelts && cellAvailable.isBelt))
            {
                cp = cellAvailable;
                if (cellAvailable.machineInCell != null)
                {
                    // toOccupy false marks a taken cell so PlaceItemInGrid skips it, even under
                    // forced placement.
                    cp.toOccupy = false;
                    placementResult.canBePlaced = false;
                    placementResult.positionsAlreadyOccupied += 1;
                } else
                {
                    cp.toOccupy = true;
                }
            }
            else
            {
                cp = new CellProperties(cellPosition, Utils.GridCellToWorld(cellPosition, worldCellSize));
                cp.toOccupy = true;
            }
            cellsToOccupy.Add(cp);
        }

        //check the cells around the placed machine for each y
        for (int y = minY; y <= maxY; y++)
        {
            //for each y, check for each side of the placed machine - here only left
            Vector3Int cellTakenPos = new Vector3Int(minX - 1, 0, y);
            CellProperties cp;
            if (gridOccupancy.TryGetValue(cellTakenPos, out cp))
            {
                if (cp.machineInCell != null)
                {
                    cp.toOccupy = false;
                    cellsToOccupy.Add(cp);
                }
            }

            //for each y, check for each side of the placed machine - here only right
            cellTakenPos = new Vector3Int(maxX+1, 0, y);
            if (gridOccupancy.TryGetValue(cellTakenPos, out cp))
            {
                if (cp.machineInCell != null)
                {
                    cp.toOccupy = false;
                    cellsToOccupy.Add(cp);
                }
            }
        }
        //for each x, check for each side of the placed machine - here only front
        for (int x = minX; x <= maxX; x++)
        {
            //for each x, check for each side of the placed machine - here only bottom
            Vector3Int cellTakenPos = new Vector3Int(x, 0, minY - 1);
            CellProperties cp;
            if (gridOccupancy.TryGetValue(cellTakenPos, out cp))
            {
                if (cp.machineInCell != null)
                {
                    cp.toOccupy = false;
                    cellsToOccupy.Add(cp);
                }
            }

            //for each x, check for each side of the placed machine - here only top
            cellTakenPos = new Vector3Int(x, 0, maxY + 1);
            if (gridOccupancy.TryGetValue(cellTakenPos, out cp))
            {
                if (cp.machineInCell != null)
                {
                    cp.toOccupy = false;
                    cellsToOccupy.Add(cp);
                }
            }
        }

        //SMART-GATHERING---------
        // check for each of the cells gathered that are occupied, check their own conns against the ones expected by the placed object
        foreach (CellProperties o in cellsToOccupy)
        {
            //smartGathering: check for each conn occupied on each side of each CELL AROUND you're placing and make sure it has a valid conn to connect with T
            if (o.isFree) continue;

            foreach(var connPos in o.connections)
            {
                ConnectionType conTypePos = objectToPlace.ExpectedConnectionType(connPos.Key);
                ConnectionType conTypeOcc = connPos.Value != null ? connPos.Value.myType : ConnectionType.none;
                //if T has a conn at the position in the index (any: T has no port there)
                if (conTypePos != ConnectionType.none && conTypePos != ConnectionType.any)
                {
                    //if the expected conn type at that index in T is different from what's taken, set the results for conn incompatible, so there's an error
                    if (conTypePos != conTypeOcc)
                    {
                        placementResult.canBePlaced = false;
                        placementResult.incompatibleConnections += 1;
                    }
                }
            }
        }
        return cellsToOccupy;
    }

    ////////// 
    /// Set Cells
    //should be used to erase something (Cleanup everything in a selection in the world)
    public void ClearWorldCellsSelection(Vector3[] cells)
    {
        foreach (var cell in cells)
        {
            Vector3Int worldCellPosition = Utils.WorldToGridCell(cell, worldCellSize);
            //only destroy a machine which is located on the position selected (only get the machine once)
            if (gridOccupancy.TryGetValue(worldCellPosition, out CellProperties CP))
            {
                //destroy machine
                if (CP.machineInCell != null)
                {
                    DestroyMachine(CP.machineInCell);
                }

                gridOccupancy.Remove(worldCellPosition);
            }
        }
    }

    ////////// GETTERS
    ///
    // returns the closest connections that are available to allow for the selection connection dots to appear properly
    public ConnectionType[] GetConnsAtWorldCell(Vector3 worldCellPosition)
    {
        Vector3Int  gridCellPos = Utils.WorldToGridCell(worldCellPosition, worldCellSize);
        return GetConnsAtGridCell(gridCellPos);
    }

    public ConnectionType[] GetConnsAtGridCell(Vector3Int cellGridPosition)
    {
        // Result order is top, right, bottom, left; the type is read from the cell's own side, so
        // a point feeding out of this cell is an output.
        ConnectionType[] newConnType = new[] { ConnectionType.none, ConnectionType.none, ConnectionType.none, ConnectionType.none };

        Vector3 cornerPosition = new Vector3(cellGridPosition.x + 0.5f, cellGridPosition.y, cellGridPosition.z + 1f);
        if (connsOccupancy.TryGetValue(cornerPosition, out ConnPointProperties connPosProp)) 
        {
            if (connPosProp.inputFromCellGrid == cellGridPosition)
            {
                newConnType[0] = ConnectionType.output;
            } else if (connPosProp.outputToCellGrid == cellGridPosition)
            {
                newConnType[0] = ConnectionType.input;
            }
        }
        cornerPosition -= new Vector3(0f, 0f, 1f);
        if (connsOccupancy.TryGetValue(cornerPosition, out connPosProp))
        {
            if (connPosProp.inputFromCellGrid == cellGridPosition)
            {
                newConnType[2] = ConnectionType.output;
            }
            else if (connPosProp.outputToCellGrid == cellGridPosition)
            {
                newConnType[2] = ConnectionType.input;
            }
        }
        
        cornerPosition = new Vector3(cellGridPosition.x, cellGridPosition.y, cellGridPosition.z + 0.5f);
        if (connsOccupancy.TryGetValue(cornerPosition, out connPosProp))
        {
            if (connPosProp.inputFromCellGrid == cellGridPosition)
            {
                newConnType[3] = ConnectionType.output;
            }
            else if (connPosProp.outputToCellGrid == cellGridPosition)
            {
                newConnType[3] = ConnectionType.input;
            }
        }
        cornerPosition += new Vector3(1, 0, 0);
        if (connsOccupancy.TryGetValue(cornerPosition, out connPosProp))
        {
            if (connPosProp.inputFromCellGrid == cellGridPosition)
            {
                newConnType[1] = ConnectionType.output;
            }
            else if (connPosProp.outputToCellGrid == cellGridPosition)
            {
                newConnType[1] = ConnectionType.input;
            }
        }
        return newConnType;
    }

    public MachinesSaveData[] GetMachinesDataToSave()
    {
        List <MachinesSaveData> machinesData = new List<MachinesSaveData>();

        for (int i = 0; i < constructedMachines.Count; ++i)
        {
            ConstructableMachines CM = constructedMachines[i];
            // Machines whose root cell no longer holds a machine are left out of the save.
            if (GetMachineGridPos(CM.gridAddress, out MachineBase mb))
            {
                MachinesSaveData data = new MachinesSaveData
                {
                    gridAddress = CM.gridAddress,
                    //save data: worldPos(CM), relative position (to itemmachine), rotation
                    placementPosition = CM.placementPosition,
                    placementOffSet = CM.placementOffSet,
                    placementRotation = CM.placementRotation,
                    speed = mb.speed,
                    MachineName = CM.machineName,
                    ItemPrefab = CM.MachinePrefab,
                    UniquePrefabID = CM.UniquePrefabID,
                    ItemsIn = mb.GetItemsIn()
                };
                machinesData.Add(data);
            }

        }

        return machinesData.ToArray();
    }
}
