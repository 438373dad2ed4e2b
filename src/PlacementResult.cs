/// <summary>
/// Outcome of a placement check; the counters record why placement failed.
/// </summary>
public struct PlacementResult
{
    public bool canBePlaced;
    // if placement not possible, log why
    public int outOfGrid;
    public int positionsAlreadyOccupied;
    public int incompatibleConnections;
}
