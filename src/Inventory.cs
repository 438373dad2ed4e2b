/*
 * Keeps a fixed number of item stacks as type and count pairs. AddItem tops up existing stacks of
 * the same type before opening new ones, and any amount left once every stack slot is used is not
 * stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    [SerializeField] private int numberOfStacks = 10;
    [SerializeField] private int maxStack = 100;
    private List<(Type, int)> _inventory = new List<(Type, int)>();

    public void AddItem(Type type, int amount)
    {
        // Fills the stacks of this type that have room, then opens new stacks while there is room.
        for (int i = 0; i < _inventory.Count && amount > 0; i++)
        {
            (Type type, int amount) item = _inventory[i];
            if (item.type == type)
            {
                int itemAmount = item.amount;
                if (itemAmount >= maxStack)
                    continue;
                // Only the room left in the stack is taken: with maxStack 100, a stack at 80 and
                // 50 to add, 20 goes here and 30 opens a new stack.
                int added = Mathf.Min(amount, maxStack - itemAmount);
                _inventory[i] = (type, itemAmount + added);
                amount -= added;
            }
        }

        while (amount > 0 && _inventory.Count < numberOfStacks)
        {
            int added = Mathf.Min(amount, maxStack);
            _inventory.Add((type, added));
            amount -= added;
        }
    }
}
