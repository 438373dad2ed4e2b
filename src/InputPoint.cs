using UnityEngine;

public class InputPoint : ConnectPointBase
{
    public InputPoint(Transform _transform, MachineBase _machine) : base(_transform, _machine, ConnectionType.input)
    {
    }

    // Marks the item as entering the machine here, at the port, at the port's height.
    public void TakeItem(Item _item)
    {
        _item.entryPoint = gridPosition;
        _item.machineInCharge = machine;
        _item.position = position;
    }

    /// <summary>
    /// The load path: the item keeps its saved place on its path and is shown there at once.
    /// </summary>
    public void AddItemRaw(Item _item, float _pathPosition, int _pathIndex)
    {
        TakeItem(_item);
        _item.itemPathPosition = _pathPosition;
        _item.pathToFollowIndex = _pathIndex;
        machine.AddItemRaw(_item);
    }
}
