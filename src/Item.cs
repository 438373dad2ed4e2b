using System;
using UnityEngine;

// This class is supposed to be the very base for any type of item that can travel in units.
//If this class will be abstract or not i don't know at the moment, the more it will develop the more we will understand which path to take.

[SelectionBase]
public class Item : MonoBehaviour
{
    /// <summary>
    /// Falls back to "&lt;full type name&gt;-&lt;object name before any '(' &gt;" in Awake when
    /// null or shorter than two characters.
    /// </summary>
    [SerializeField]
    public string itemName;

    private float _itemPathPosition;

    // Holds the Index of the controller's methods that will dictate the path it will follow, the actual path is Lazy so not initialized in the original controller.
    [HideInInspector]
    public int pathToFollowIndex;

    //Renderer for visual and for bounds
    private Renderer myRenderer;

    //Dimensions
    [HideInInspector]
    public float maxLenght { get; private set; }

    [HideInInspector]
    public Bounds bounds => myRenderer.bounds;

    //A reference to the Controller
    [HideInInspector]
    public MachineBase machineInCharge;

    // TRANSFORM PROPERTIES PROPAGATION
    [HideInInspector]
    public Quaternion rotation
    {
        get => transform.rotation;
        set => transform.rotation = value;
    }

    [HideInInspector]
    public Vector3 position
    {
        get => transform.position;
        set => transform.position = value;
    }

    [HideInInspector]
    public float itemPathPosition
    {
        get => _itemPathPosition;
        // Clamped so the value always stays in the 0..1 range of a path fraction, whatever is
        // added to it.
        set => _itemPathPosition = Mathf.Clamp(value, 0f, 1f);
    }

    [HideInInspector]
    public Vector3 entryPoint;
    [HideInInspector]
    public Vector3 exitPoint;

    void Awake()
    {
        // Assumes the first child holds the Renderer; bounds and maxLenght both come from it.
        var child = gameObject.transform.GetChild(0);
        myRenderer = child.GetComponent<Renderer>();
        var b = bounds.size;
        // Longest horizontal side, e.g. bounds 2 x 1 x 3 gives 3; the height is ignored.
        maxLenght = Mathf.Max(b.x, b.z);

        // Items start hidden and are shown only when placed on a path.
        gameObject.SetActive(false);

        if (itemName == null || itemName.Length < 2)
        {

            int parenthIndex = name.IndexOf("(");
            int untilIndex = parenthIndex < 0 ? name.Length : parenthIndex;
            var theName = name.Substring(0, untilIndex);

            itemName = this.GetType().FullName + "-" + theName;
        }
    }

    /// <summary>
    /// Gap between the two centres minus half of each length; negative when the items overlap.
    /// </summary>
    public static float SimpleDistance(Item a, Item b) => Vector3.Distance(a.bounds.center, b.bounds.center) - (a.maxLenght + b.maxLenght) * 0.5f;

}
