/*
 * Receives a dragged InventoryItem: an empty slot adopts it, while a slot holding the same item
 * takes as much of the dragged count as fits.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InventorySlot : MonoBehaviour, IDropHandler
{
    public void OnDrop (PointerEventData eventData)
    {
        InventoryItem dragItem = eventData.pointerDrag.GetComponent<InventoryItem>();
        if (transform.childCount == 0)
        {
            dragItem.parentAfterDrag = transform;
        }
        else
        {
            InventoryItem existingInSlot = transform.GetChild(0).GetComponent<InventoryItem>();
            if (existingInSlot.itemSO != dragItem.itemSO) 
            {
                return;
            }
            // Clamped to the free room: with 90 of 100 in the slot and 30 dragged, 10 move and 20
            // stay on the dragged item, which returns to its old parent.
            int transferAmount = Mathf.Clamp(dragItem.count, 0, existingInSlot.maxStack - existingInSlot.count);
            existingInSlot.count += transferAmount;
            existingInSlot.RefreshCount();
            dragItem.count -= transferAmount;
            dragItem.RefreshCount();
            if (dragItem.count == 0 )
            {
                Destroy(dragItem.gameObject);
            }
        }
    }
}
