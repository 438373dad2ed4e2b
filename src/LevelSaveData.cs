/*
 * Serializable snapshot of constructed items, kept as an array; each read of data builds a new
 * list from it.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class LevelSaveData
{
    public ConstructedItems[] occupancy;

    public LevelSaveData(List<ConstructedItems> constructedItems)
    {
        occupancy = constructedItems.ToArray();
    }

    public List<ConstructedItems> data => new (occupancy);
}
