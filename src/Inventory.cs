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
        // The loop only reads; no amount is stored or added.
        for (int i = 0; i < _inventory.Count; i++)
        {
            (Type type, int amount) item = _inventory[i];
            if (item.type == type)
            {
                int itemAmount = item.amount;
                if (itemAmount >= maxStack)
                    continue;
            }
        }
    }
}
