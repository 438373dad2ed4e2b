/*
 * Turns scaled game time into a stock of items and hands them to output points from the object
 * pool. On each physics step while operating, it adds at most one item to a capped buffer once the
 * extraction interval has passed. It then ticks a separate cooldown for each output, visiting them
 * in a rotating order, and when a cooldown runs out it tries to send a new pooled item to that
 * output. A negative itemsToOutput means the total output has no limit.
 */
using UnityEngine;

public class MachineResourceExtractor : MachineBase
{
    /// <summary>
    /// Negative means unlimited; zero or more stops all extraction and sending once
    /// totalItemsOutput reaches it.
    /// </summary>
    [SerializeField] private int itemsToOutput = -1;
    [SerializeField] private int MaxBuffer = 60;
    [SerializeField] private int maxItemsPerOutputPerMinute = 120;
    [SerializeField] private int itemsExtractedPerMinute = 240;
    [SerializeField] private string prefabOfChoice;

    private Item spawnedItem;

    //Buffer
    private int CurrentBuffer = 0;
    private float[] timeUntilNextOutput;
    private float timeSinceLastExtract = 0;

    private int lastOutputToSend = 0;

    private int slot0Item;

    protected override void Awake()
    {
        isConveyorBelt = false;
        base.Awake();
        // There is one cooldown per output, and all start at zero, so every output may send on the
        // first step.
        timeUntilNextOutput = new float[numbOutputs];

        for (int i = 0; i < numbOutputs; i++)
        {
            timeUntilNextOutput[i] = 0;
        }
        slot0Item=UnityEngine.Random.Range(0,numbOutputs - 1);

    }

    public void FixedUpdate()
    {
        if (mode != OperatingMode.moving) return;
        if (itemsToOutput >= 0 && totalItemsOutput >= itemsToOutput) return;

        var deltaTime = Time.deltaTime * GameManager.Instance.playerGameSpeedMultiplier;
        timeSinceLastExtract += deltaTime;

        // At 240 per minute the interval is 60 / 240 = 0.25 s of scaled time. Resetting the timer
        // to zero, rather than subtracting the interval, limits extraction to one item per step.
        if (CurrentBuffer < MaxBuffer && timeSinceLastExtract >= 60 / (float)itemsExtractedPerMinute)
        {
            CurrentBuffer++;
            timeSinceLastExtract = 0;
        }

        if (outputPoints != null)
        {
            // The order starts just after the last output that accepted an item. With three
            // outputs and lastOutputToSend at 1, the order is 2, 0, 1, so the same output does not
            // always drain the shared buffer first.
            var tmpIndex = lastOutputToSend+1;
            for (var index = 0; index < outputPoints.Count; index++)
            {
                //Distribute fairly between the outputs, using a rotating index
                int i = (index + tmpIndex) % outputPoints.Count;

                timeUntilNextOutput[i] -= deltaTime;
                if (timeUntilNextOutput[i] < 0)
                {
                    if (SendToConv(i))
                    {
                        lastOutputToSend = i;
                    }

                    // The cooldown restarts whether or not the send succeeded, so a refused output
                    // waits a full 60 / maxItemsPerOutputPerMinute (0.5 s at 120) before it tries
                    // again.
                    timeUntilNextOutput[i] = 60 / (float)maxItemsPerOutputPerMinute;
                }
            }
        }
    }

    public override void StartOperating()
    {
        base.StartOperating();
    }


    private bool SendToConv(int convBeltIndex)
    {
        // An empty buffer or a reached limit sends nothing and takes no item from the pool.
        if (CurrentBuffer <= 0 || (itemsToOutput >= 0 && totalItemsOutput >= itemsToOutput)) return false;
        return SendNewItem(convBeltIndex);
    }

    private bool SendNewItem(int outputIndex)
    {
        
        // A prefab name that is null or shorter than two characters means any registered Item is
        // picked at random.
        if (prefabOfChoice == null || prefabOfChoice.Length < 2)
        {
            spawnedItem = itemsPool.GetRandom<Item>();
        }
        else
        {
            spawnedItem = itemsPool.Get<Item>(prefabOfChoice);
        }

        spawnedItem.gameObject.SetActive(false);
        
        var success = outputPoints[outputIndex].SendItem(spawnedItem);
        if (success)
        {
            totalItemsOutput++;
            CurrentBuffer--;
        }
        else
        {
            // A refused item goes back under the Item type and its itemName, which is the key
            // CreatePool registered it with, and the buffer stays unchanged.
            itemsPool.Return(spawnedItem.itemName, spawnedItem);
        }

        spawnedItem = null;

        return success;
    }

    public override void DestroySelf()
    {
        if(spawnedItem!=null){
            itemsPool.Return(spawnedItem.itemName, spawnedItem);
            spawnedItem = null;
        }
        ClearAllPorts();
        Destroy(gameObject);
    }

    protected override void SetPathToFollow()
    {
    }
}
