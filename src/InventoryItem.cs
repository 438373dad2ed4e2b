/*
 * A draggable inventory icon shows the item's sprite and count and lifts itself to the root
 * transform while dragged. On release it returns to parentAfterDrag, which a slot's drop handler
 * may have pointed at itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class InventoryItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header ("UI")]
    public Image image;
    public TextMeshProUGUI countText;

    [HideInInspector] public ItemSO itemSO;
    [HideInInspector] public Transform parentAfterDrag;
    [HideInInspector] public int count = 1;
    [HideInInspector] public int maxStack;

    public void InitialiseItem (ItemSO _newItem)
    {
        itemSO = _newItem;
        image.sprite = _newItem.image;
        // Non-stackable items cap at one, which limits how much InventorySlot can merge into this
        // item.
        maxStack = _newItem.stackable ? _newItem.maxStack : 1;
        RefreshCount();
    }

    public void RefreshCount()
    {
        countText.text = count.ToString();
        countText.gameObject.SetActive(count > 1);
    }

    public void OnBeginDrag (PointerEventData eventData)
    {
        // Turning off raycasts lets the slot under the pointer, not this icon, receive the drop.
        image.raycastTarget = false;
        parentAfterDrag = transform.parent;
        transform.SetParent(transform.root);
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = Input.mousePosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        image.raycastTarget = true;
        transform.SetParent(parentAfterDrag);
    }
}
