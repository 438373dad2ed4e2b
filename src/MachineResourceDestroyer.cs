/*
 * Input-only machine that pulls held items out of the pool at a set rate and animates a piston for
 * each destruction. Items must have entered through an input whose per-input cooldown has run out,
 * and a shared gap of 60 / itemsDestroyedPerMinute seconds, 0.25 at 240, must have passed since
 * the last destruction.
 */
using UnityEngine;

public class MachineResourceDestroyer : MachineBase
{
    [SerializeField]
    private int maxItemsPerInputPerMinute = 120;

    [SerializeField]
    private float itemsDestroyedPerMinute = 240;

    [SerializeField]
    private GameObject movingPiston;
    [SerializeField]
    private float pistonSpeed = 3f;
    [SerializeField]
    private float pistonMinY = 5;
    [SerializeField]
    private float pistonMaxY = 15;
    private float pistonPosition = 1;
    private bool pistonIsMoving = false;

    protected float[] timeUntilNextIntake;

    protected float timeSinceLastDestruction;

    protected override void Awake()
    {
        // Set before base.Awake, so belt height comes from the first port instead of a belt child.
        isConveyorBelt = false;

        base.Awake();

        // Sized after base.Awake because SetConnectionsArray may have replaced numbInputs with the
        // Input child count.
        timeUntilNextIntake = new float[numbInputs];

        for (int i = 0; i < numbInputs; i++)
        {
            timeUntilNextIntake[i] = 0;
        }
    }

    protected void FixedUpdate()
    {
        if (mode != OperatingMode.moving) return;

        float moveDelta = Time.deltaTime * GameManager.Instance.playerGameSpeedMultiplier;

        // When a destruction starts a stroke while the piston is at 1 or more, the position wraps
        // back near 0. Each fixed step then adds pistonSpeed × delta × input rate / destroy rate,
        // so 3 × 0.02 × 120/240 = 0.03.
        if (pistonPosition >= 1)
        {
            if (pistonIsMoving)
            {
                pistonPosition += pistonSpeed * moveDelta  * itemsInputedPerMinute / itemsDestroyedPerMinute - 1;
                MovePiston();
            }
            pistonIsMoving = false;
        } else
        {
            pistonPosition += pistonSpeed * moveDelta * itemsInputedPerMinute / itemsDestroyedPerMinute;
            MovePiston();
        }

        for (int i = 0; i < numbInputs; i++)
        {
            timeUntilNextIntake[i] -= moveDelta;
        }

        timeSinceLastDestruction += moveDelta;

        if (isEmpty || timeSinceLastDestruction < 60 / itemsDestroyedPerMinute) return;

        foreach (var item in ItemsIn)
        {
            for (int i = 0; i < numbInputs; i++)
            {
                // After a match the item is pooled and the method returns at once, so at most one
                // item is destroyed per step. That input then waits 60 / maxItemsPerInputPerMinute
                // seconds, 0.5 at 120.
                if (timeUntilNextIntake[i] > 0) continue;

                if (item.entryPoint == inputPoints[i].gridPosition)
                {
                    DestroyItem(item);
                    pistonIsMoving = true;
                    timeUntilNextIntake[i] = 60f / maxItemsPerInputPerMinute;
                    timeSinceLastDestruction = 0;
                    return;
                }
            }
        }
    }

    private void MovePiston()
    {
        // The height follows sin over 0 to π, so positions 0 and 1 sit at pistonMinY and 0.5
        // reaches pistonMaxY.
        var theta = Mathf.Lerp(0, Mathf.PI, pistonPosition);

        var y = pistonMinY + (pistonMaxY - pistonMinY) * Mathf.Sin(theta);

        movingPiston.transform.position = new Vector3(movingPiston.transform.position.x, y, movingPiston.transform.position.z);
    }

    /// <summary>
    /// The index is a port's connectionReferenceIndex, which SetConnectionsArray makes equal to its
    /// slot in timeUntilNextIntake.
    /// </summary>
    public override bool CanTakeItem(int connectReference)
    {
        return timeUntilNextIntake[connectReference] <= 0;
    }

    protected override void SetConnectionsArray()
    {
        base.SetConnectionsArray();

        for (int i = 0; i < inputPoints.Count; i++)
        {
            inputPoints[i].connectionReferenceIndex = i;
        }
    }

    protected override void SetPathToFollow()
    {

    }
}
