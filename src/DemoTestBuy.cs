/*
 * Test helper that buys items by index into inventoryManager and toggles the inventory UI.
 */
using UnityEngine;

public class DemoTestBuy : MonoBehaviour
{
    public InventoryManager inventoryManager;
    public ItemSO[] itemsToBuy;
    public UIManager uiManager;

    /// <summary>
    /// id must index itemsToBuy, or the array access throws IndexOutOfRangeException.
    /// </summary>
    public void BuyItem(int id)
    {
        if (inventoryManager.AddItem(itemsToBuy[id]))
            Debug.Log("Item " + itemsToBuy[id].name + " added to inventory");
        else
            Debug.Log("Item " + itemsToBuy[id].name + " could not be added to the inventory");
    }

    public void ShowHideInventory()
    {
        uiManager.ToggleInventory();
    }
}
