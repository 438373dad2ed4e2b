/*
 * Finds a route between two grid cells on the x–z plane, moving only through free cells, or belt
 * cells when allowed, inside a box around both ends. Each search state is a move: a pfqCell stands
 * on pos, came from from and heads to to. Its fCost is the cost so far, gCost is the Manhattan
 * distance from to to the goal, and hCost is their sum. findPathQuickSearch picks a first step and
 * expands states with PFQCheckNewCell, which filters them through pfqIsValidCell and pfqTryAdd.
 * When a state lands on the goal, it walks the recorded moves back into finalPath, which runs from
 * end to start and stays empty if no route is found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathFinder
{
    public List<Vector3Int> finalPath = new();
    public List<CellWithConns> finalPathWithConns = new();
    List<Vector3Int> cellsToSearch = new();
    List<Vector3Int> searchedCells = new();

    Dictionary<Vector3Int, CellProperties> gridOccupancy;
    Dictionary<Vector3Int, pfCell> cells = new();
    Dictionary<Vector3, ConnPointProperties> connsOccupancy;
    Vector3Int minGridBound;
    Vector3Int maxGridBound;
    Vector3Int minLimits = Vector3Int.zero;
    Vector3Int maxLimits = Vector3Int.zero;

    //Quick search
    Dictionary<(Vector3Int,Vector3Int), pfqCell> pfqCellsChecked = new();
    List<pfqCell> pfqCellsToCheck = new();
    /// <summary>
    /// These are the smallest width along x and depth along z of the search box; a narrower box is
    /// widened around the two ends.
    /// </summary>
    int minHorizontalDistance = 32;
    int minVerticalDistance = 18;


    FactoryManager factoryManager;
    /// <summary>
    /// This is the largest allowed open list; going past it throws an exception instead of
    /// returning an empty path.
    /// </summary>
    int maxPfqCellsToCheckSize;
    bool ignoreBelts;
    int turnPenalty;
    int turnMultiplier;


    /// <summary>
    /// The grid bounds are Vector3Int values copied here, so later changes on the manager are not
    /// seen. The occupancy dictionaries are the objects the manager references at this moment.
    /// </summary>
    public PathFinder(FactoryManager _factoryManager, int _turnPenalty = 9, int _turnMultiplier = 4)
    {
        factoryManager = _factoryManager;
        gridOccupancy = _factoryManager.gridOccupancy;
        connsOccupancy = _factoryManager.connsOccupancy;
        minGridBound = _factoryManager.minGridBound;
        maxGridBound = _factoryManager.maxGridBound;
        turnPenalty = _turnPenalty;
        turnMultiplier = _turnMultiplier;
    }

    /// <summary>
    /// Expands the move from _originCell into _newCell into up to three successors, each standing
    /// on _newCell. Going straight on costs _moveCost, and a turn to either side costs _moveCost
    /// plus _turnCost. For example, from (0,0,0) into (0,0,1) the candidates head to (0,0,2),
    /// (1,0,1) and (-1,0,1), with fCost of origin+1, origin+10 and origin+10 at the defaults. Only
    /// each target cell is validated here; _newCell was validated earlier, when it was a previous
    /// target or the first cell.
    /// </summary>
    private pfqCell[] PFQCheckNewCell(Vector3Int _originCell, Vector3Int _newCell, Vector3Int _finalDestCell,
        int _fCostOrigin, int _gCostOrigin, int _moveCost = 1, int _turnCost = 9)
    {
        List<pfqCell> newCellspfCells = new();
        

        var deltaOrigNew = _newCell - _originCell;
        // A zero x step counts as a move along z, so the side turns change x; otherwise the move
        // is along x and the turns change z.
        if (deltaOrigNew.x == 0)
        {
            #region Origin - NewNode is along Z

            var cellToCheck = _newCell;
            cellToCheck.z += deltaOrigNew.z;
            if (pfqIsValidCell(cellToCheck))
            {
                var pfqCell = new pfqCell
                {
                    pos = _newCell,
                    from = _originCell,
                    to = cellToCheck,
                    fCost = _fCostOrigin + _moveCost,
                    gCost = Distance(cellToCheck, _finalDestCell) * _moveCost,
                };
                pfqCell.hCost = pfqCell.fCost + pfqCell.gCost;
                if (pfqTryAdd(pfqCell)) newCellspfCells.Add(pfqCell);
            }

            cellToCheck = _newCell;
            cellToCheck.x += 1;
            if (pfqIsValidCell(cellToCheck))
            {
                var pfqCell = new pfqCell
                {
                    pos = _newCell,
                    from = _originCell,
                    to = cellToCheck,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(cellToCheck, _finalDestCell) * _moveCost,
                };
                pfqCell.hCost = pfqCell.fCost + pfqCell.gCost;
                if (pfqTryAdd(pfqCell)) newCellspfCells.Add(pfqCell);
            }

            cellToCheck.x -= 2;
            if (pfqIsValidCell(cellToCheck))
            {
                var pfqCell = new pfqCell
                {
                    pos = _newCell,
                    from = _originCell,
                    to = cellToCheck,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(cellToCheck, _finalDestCell) * _moveCost,
                };
                pfqCell.hCost = pfqCell.fCost + pfqCell.gCost;
                if (pfqTryAdd(pfqCell)) newCellspfCells.Add(pfqCell);
            }

            #endregion
        }
        else
        {
            #region Origin - NewNode is along X

            var cellToCheck = _newCell;
            cellToCheck.x += deltaOrigNew.x;
            if (pfqIsValidCell(cellToCheck))
            {
                var pfqCell = new pfqCell
                {
                    pos = _newCell,
                    from = _originCell,
                    to = cellToCheck,
                    fCost = _fCostOrigin + _moveCost,
                    gCost = Distance(cellToCheck, _finalDestCell) * _moveCost,
                };
                pfqCell.hCost = pfqCell.fCost + pfqCell.gCost;
                if (pfqTryAdd(pfqCell)) newCellspfCells.Add(pfqCell);
            }

            cellToCheck = _newCell;
            cellToCheck.z += 1;
            if (pfqIsValidCell(cellToCheck))
            {
                var pfqCell = new pfqCell
                {
                    pos = _newCell,
                    from = _originCell,
                    to = cellToCheck,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(cellToCheck, _finalDestCell) * _moveCost,
                };
                pfqCell.hCost = pfqCell.fCost + pfqCell.gCost;
                if (pfqTryAdd(pfqCell)) newCellspfCells.Add(pfqCell);
            }

            cellToCheck.z -= 2;
            if (pfqIsValidCell(cellToCheck))
            {
                var pfqCell = new pfqCell
                {
                    pos = _newCell,
                    from = _originCell,
                    to = cellToCheck,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(cellToCheck, _finalDestCell) * _moveCost,
                };
                pfqCell.hCost = pfqCell.fCost + pfqCell.gCost;
                if (pfqTryAdd(pfqCell)) newCellspfCells.Add(pfqCell);
            }

            #endregion
        }

        return newCellspfCells.ToArray();
    }

    /// <summary>
    /// Only x and z are tested against the search box, and y is not compared. A cell in range
    /// passes when the factory manager reports it free, or reports a belt while belts are ignored.
    /// </summary>
    private bool pfqIsValidCell(Vector3Int _cell)
    {
        if (_cell.z >= minLimits.z && _cell.z <= maxLimits.z &&
            _cell.x >= minLimits.x && _cell.x <= maxLimits.x)
        {
            var isOccupied = factoryManager.RefreshInputOutputAtGridPosition(_cell);
            if (isOccupied.isFree || (ignoreBelts && isOccupied.isBelt))
            {
                return true;
            }
        }

        return false;
    }

    bool pfqTryAdd(pfqCell _cellToAdd)
    {
        // States are keyed by (pos, to), so a repeated move is accepted only at a strictly lower
        // fCost. The cheaper state then replaces the record used for backtracking, and the caller
        // queues it again.
        if (pfqCellsChecked.TryGetValue((_cellToAdd.pos,_cellToAdd.to), out var _checkedPfqCell))
        {
            if (_checkedPfqCell.fCost > _cellToAdd.fCost)
            {
                pfqCellsChecked[(_cellToAdd.pos, _cellToAdd.to)] = _cellToAdd;
                return true;
            }
            return false;
        }
        pfqCellsChecked.Add((_cellToAdd.pos, _cellToAdd.to), _cellToAdd);
        return true;
    }


    public void findPathQuickSearch(Vector3Int _startPos, Vector3Int _endPos, int _moveCost = 1, int _turnCost = -1,
        bool _ignoreBelts = false, int _startDirection = 0, int _maxPfqCellsToCheckSize = 1000)
    {
        // A positive _turnCost replaces the stored turnPenalty, and that value stays in effect for
        // later calls that pass none.
        turnPenalty = _turnCost > 0 ? _turnCost : turnPenalty;
        int iterationCount = 0;
        int maxStorageSize = 0;
        bool endFound = false;
        pfqCell foundEnd = new();

        finalPath.Clear();
        finalPathWithConns.Clear();
        pfqCellsToCheck.Clear();
        pfqCellsChecked.Clear();
        ignoreBelts = _ignoreBelts;
        maxPfqCellsToCheckSize = _maxPfqCellsToCheckSize;

        minLimits = Vector3Int.Min(_startPos, _endPos);
        maxLimits = Vector3Int.Max(_startPos, _endPos);
        // For example, ends at x 10 and 20 give a width of 10, so missing = (32 - 10) / 2 = 11 and
        // x spans -1 to 31 before clamping to the grid bounds. Integer division leaves an odd
        // shortfall one cell short, and clamping can narrow the box further.
        if (maxLimits.x - minLimits.x < minHorizontalDistance)
        {
            int missing = (minHorizontalDistance - (maxLimits.x - minLimits.x)) / 2;
            maxLimits.x = Mathf.Min(maxLimits.x + missing, maxGridBound.x);
            minLimits.x = Mathf.Max(minLimits.x - missing, minGridBound.x);
        }

        if (maxLimits.z - minLimits.z < minVerticalDistance)
        {
            int missing = (minVerticalDistance - (maxLimits.z - minLimits.z)) / 2;
            maxLimits.z = Mathf.Min(maxLimits.z + missing, maxGridBound.z);
            minLimits.z = Mathf.Max(minLimits.z - missing, minGridBound.z);
        }


        var deltaX = _endPos.x - _startPos.x;
        var deltaZ = _endPos.z - _startPos.z;
        if (_startDirection == 0)
        {
            // With no direction given, -1 (try x first) is chosen when the end is farther along x
            // than along z, and 1 otherwise. Any value other than -1 starts with the z tries.
            _startDirection = Mathf.Abs(deltaX) > Mathf.Abs(deltaZ) ? -1 : 1;
        }

        var firstCell = _startPos;
        var isValid = false;
        if (_startDirection == -1 && deltaX != 0)
        {
            firstCell.x += deltaX < 0 ? -1 : 1;

            isValid = pfqIsValidCell(firstCell);
        }

        // Fallback order: step toward the end along z, then away from it along z, then toward and
        // away from it along x. When deltaZ is 0, the first z try steps to +z.
        if (!isValid)
        {
            firstCell = _startPos;
            firstCell.z += deltaZ < 0 ? -1 : 1;
            isValid = pfqIsValidCell(firstCell);
        }

        if (!isValid && deltaZ != 0)
        {
            firstCell = _startPos;
            firstCell.z += deltaZ < 0 ? 1 : -1;
            isValid = pfqIsValidCell(firstCell);
        }

        if (!isValid && deltaX != 0)
        {
            firstCell = _startPos;
            firstCell.x += deltaX < 0 ? -1 : 1;
            isValid = pfqIsValidCell(firstCell);
        }

        if (!isValid && deltaX != 0)
        {
            firstCell = _startPos;
            firstCell.x += deltaX < 0 ? 1 : -1;
            isValid = pfqIsValidCell(firstCell);
        }

        // If the start has no valid neighbour, no search runs and finalPath stays empty.
        if (!isValid) return;
        // The start is treated as the origin of a move into firstCell with zero cost so far, and
        // that move's successors form the initial open list.
        var firstCells = PFQCheckNewCell(_startPos, firstCell, _endPos, 0, (Distance(_startPos, _endPos) * _moveCost),
            _moveCost, turnPenalty);
        if (firstCells.Length == 0) return;

        foreach (var cell in firstCells)
        {
            // The goal test looks at pos, the cell being entered, so a first cell that is itself
            // the end is found without entering the loop.
            if (cell.pos == _endPos)
            {
                endFound = true;
                foundEnd = cell;
            }

            pfqCellsToCheck.Add(cell);
        }


        while (pfqCellsToCheck.Count > 0 && !endFound)
        {
            iterationCount++;

            // The open list is taken from the front in insertion order and is not sorted by hCost.
            // The search stops once any newly added state lands on the end, but only after that
            // whole batch has been queued.
            var currentCell = pfqCellsToCheck[0];
            pfqCellsToCheck.RemoveAt(0);
            var checkedCells = PFQCheckNewCell(currentCell.pos, currentCell.to, _endPos, currentCell.fCost,
                currentCell.gCost, _moveCost, turnPenalty);
            if (checkedCells.Length == 0) continue;

            foreach (var cell in checkedCells)
            {
                if (cell.pos == _endPos)
                {
                    endFound = true;
                    foundEnd = cell;
                }

                pfqCellsToCheck.Add(cell);
            }

            // The size is checked once per expansion, and throwing here ends the search with
            // finalPath still cleared.
            if (pfqCellsToCheck.Count > maxPfqCellsToCheckSize)
            {
                throw new Exception($"List too big. Max size: {maxPfqCellsToCheckSize}; list size: {pfqCellsToCheck.Count}");
            }

            if (maxStorageSize < pfqCellsToCheck.Count)
            {
                maxStorageSize = pfqCellsToCheck.Count;
            }
        }


        if (endFound)
        {
            finalPath.Add(foundEnd.pos);
            // The record keyed (from, pos) is the move that entered the current from cell, so each
            // step goes back one cell until reaching the move that left the start. The start
            // itself is added last, which gives end-to-start order.
            while (foundEnd.from != _startPos)
            {
                finalPath.Add(foundEnd.from);
                foundEnd = pfqCellsChecked[(foundEnd.from, foundEnd.pos)];
            }

            finalPath.Add(foundEnd.from);
        }
        
    }

    /// <summary>
    /// Manhattan distance on x and z only. For example, (0,0,0) to (3,5,-4) gives 3 + 4 = 7, and y
    /// is ignored.
    /// </summary>
    private int Distance(Vector3Int _orig, Vector3Int _dest) => Mathf.Abs(_orig.x - _dest.x) + Mathf.Abs(_orig.z - _dest.z);


    private struct pfCell
    {
        public Vector3Int pos;
        public float fCost;
        public float gCost;
        public float hCost;
        public Vector3Int connection;

        /// <summary>
        /// The costs start at float.MaxValue, so any real cost compares lower.
        /// </summary>
        public pfCell(Vector3Int _pos)
        {
            pos = _pos;
            fCost = float.MaxValue;
            gCost = float.MaxValue;
            hCost = float.MaxValue;
            connection = new Vector3Int();
        }
    }

    public struct CellWithConns
    {
        public Vector3Int pos;
        public ConnectionType[] connTypes;

        /// <summary>
        /// There are four connection slots, and each starts as ConnectionType.none.
        /// </summary>
        public CellWithConns(Vector3Int _pos)
        {
            pos = _pos;
            connTypes = new[]
                { ConnectionType.none, ConnectionType.none, ConnectionType.none, ConnectionType.none };
        }
    }

    /// <summary>
    /// Because this is a value type, pfqCellsChecked and the open list hold copies, so changing a
    /// state after adding it does not change the stored record.
    /// </summary>
    private struct pfqCell
    {
        public Vector3Int pos;
        public Vector3Int from;
        public Vector3Int to;

        public int fCost;
        public int gCost;
        public int hCost;
        
    }
}
