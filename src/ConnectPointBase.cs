using UnityEngine;

/// <summary>
/// A machine's port: a child transform on the edge of one of its cells, facing the flow of items.
/// Ports of two machines meet at the same gridPosition and link both ways.
/// </summary>
public abstract class ConnectPointBase
{
    public Transform transform;
    public MachineBase machine;
    public ConnectionType myType;
    public int connectionReferenceIndex;

    // The opposite port this one is linked with, or null.
    public ConnectPointBase connectedTo;

    private GameObject staticArrow;

    protected ConnectPointBase(Transform _transform, MachineBase _machine, ConnectionType _type)
    {
        transform = _transform;
        machine = _machine;
        myType = _type;
    }

    public Vector3 position => transform.position;

    // Grid units: x and z to the half cell (the ports sit on cell edges), y the cell layer.
    public Vector3 gridPosition => new Vector3(
        Mathf.Round(position.x / machine.worldCellSize * 2) / 2,
        Mathf.FloorToInt(position.y / machine.worldCellSize),
        Mathf.Round(position.z / machine.worldCellSize * 2) / 2);

    // The port's facing on the grid axes, which is the direction the items flow through it.
    public Vector3 flowDirection
    {
        get
        {
            var forward = transform.forward;
            return Mathf.Abs(forward.x) > Mathf.Abs(forward.z)
                ? new Vector3(Mathf.Sign(forward.x), 0, 0)
                : new Vector3(0, 0, Mathf.Sign(forward.z));
        }
    }

    public bool CanConnectTo(ConnectPointBase _other)
    {
        return _other != null && _other.machine != machine && _other.myType != myType
            && _other.gridPosition == gridPosition;
    }

    /// <summary>
    /// Links both ports to each other. FactoryManager passes false for _checkFit, since it pairs
    /// only the input and output it holds at the same connection point.
    /// </summary>
    public bool ConnectTo(ConnectPointBase _other, bool _checkFit = true)
    {
        if (_other == null || (_checkFit && !CanConnectTo(_other))) return false;

        Disconnect();
        _other.Disconnect();
        connectedTo = _other;
        _other.connectedTo = this;
        return true;
    }

    /// <summary>
    /// Both ports forget each other. With _keepArrow false the port's mini arrow goes too, as its
    /// machine is being removed.
    /// </summary>
    public void Disconnect(bool _keepArrow = true)
    {
        if (connectedTo != null && connectedTo.connectedTo == this)
        {
            connectedTo.connectedTo = null;
        }
        connectedTo = null;

        if (!_keepArrow) ClearStaticArrow();
    }

    public void SetStaticArrow(GameObject _arrow)
    {
        ClearStaticArrow();
        staticArrow = _arrow;
        staticArrow.transform.SetParent(transform, false);
        staticArrow.transform.localPosition = Vector3.zero;
        staticArrow.transform.localRotation = Quaternion.identity;
    }

    public void ClearStaticArrow()
    {
        if (staticArrow != null) Object.Destroy(staticArrow);
        staticArrow = null;
    }
}
