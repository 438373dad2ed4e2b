using UnityEngine;

/// <summary>
/// Static data describing an item type for display and stacking.
/// </summary>
[CreateAssetMenu(menuName = "ScriptableObjects/ItemSO")]
public class ItemSO : ScriptableObject
{
    [Header("Item Details")]

    public string itemName;                 // Name of the index 
    public Sprite image;                    // Item's image 
    public bool stackable = true;           // If a item is stackable
    public int maxStack = 50;               // Max stack amount per gameobject
}
