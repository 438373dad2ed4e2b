using UnityEngine;

public class OutputPoint : ConnectPointBase
{
    public OutputPoint(Transform _transform, MachineBase _machine) : base(_transform, _machine, ConnectionType.output)
    {
    }

    /// <summary>
    /// Hands the item to the linked input's machine if it can take it; returns whether it did.
    /// </summary>
    public bool SendItem(Item _item)
    {
        var input = connectedTo as InputPoint;
        if (input == null || input.machine == null || !input.machine.CanTakeItem(input.connectionReferenceIndex)) return false;

        // AddItem ignores the item unless the machine is moving.
        int before = input.machine.itemsInCount;
        input.TakeItem(_item);
        input.machine.AddItem(_item);
        return input.machine.itemsInCount > before;
    }
}
