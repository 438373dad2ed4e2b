/*
 * Adds items to a fixed array of slots, where a slot's item is the InventoryItem among its
 * children. Each call adds one unit, either by stacking or by spawning a new item.
 */
using UnityEngine;

public class InventoryManager : MonoBehaviour
{
    public InventorySlot[] inventorySlots;
    public GameObject inventoryItemPrefab;

    public bool AddItem(ItemSO _itemSO)
    {
        //Find an empty slot and spawn the item
        for (int i = 0; i < inventorySlots.Length; i++)
        {
            // Slots are checked in order and the first usable one wins. With slots [A full, empty,
            // A at 3], adding A spawns in the empty slot instead of stacking.
            InventorySlot slot = inventorySlots[i];
            InventoryItem itemInSlot = slot.GetComponentInChildren<InventoryItem>();
            if (itemInSlot == null)
            {
                SpawnNewItem(_itemSO, slot);
                return true;
            }
            else if (itemInSlot.itemSO == _itemSO && itemInSlot.count < itemInSlot.maxStack)
            {
                itemInSlot.count++;
                itemInSlot.RefreshCount();
                return true;
            }
        }

        //No empty slot, find empty space in slots with same items
        for (int i = 0; i < inventorySlots.Length; i++)
        {
            InventoryItem itemInSlot = inventorySlots[i].GetComponentInChildren<InventoryItem>();
            if (itemInSlot != null && itemInSlot.itemSO == _itemSO && itemInSlot.count < itemInSlot.maxStack)
            {
                itemInSlot.count++;
                itemInSlot.RefreshCount();
                return true;
            }
        }

        //Not enough space
        return false;
    }

    void SpawnNewItem(ItemSO _itemSO, InventorySlot _slot)
    {
        // Parenting the item under the slot is what lets GetComponentInChildren find it later.
        GameObject newItemGO = Instantiate(inventoryItemPrefab, _slot.transform);
        InventoryItem newItem = newItemGO.GetComponent<InventoryItem>();
        newItem.InitialiseItem(_itemSO);
    }
}
