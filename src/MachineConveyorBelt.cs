using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Carries items along its routes, each from one of its inputs to one of its outputs.
/// </summary>
public class MachineConveyorBelt : MachineBase
{
    // Input and output index of each route, in the order of pathsToFollowArray.
    private List<(int input, int output)> routes = new();

    // Route each input hands its next item to, so splitters share items between their outputs.
    private int[] nextRoute = new int[0];

    protected override void Awake()
    {
        isConveyorBelt = true;
        base.Awake();
    }

    protected override void SetPathToFollow()
    {
        routes.Clear();
        for (int i = 0; i < inputPoints.Count; i++)
        {
            // A cross goes straight through; otherwise an input feeds every output.
            var straight = outputPoints.Find(o => o.flowDirection == inputPoints[i].flowDirection);
            for (int o = 0; o < outputPoints.Count; o++)
            {
                if (straight == null || inputPoints.Count == 1 || outputPoints[o] == straight) routes.Add((i, o));
            }
        }

        Vector3 centre = bounds.center;
        centre.y = beltYPos;
        pathsToFollowArray = new ItemPathToFollow[routes.Count];
        for (int r = 0; r < routes.Count; r++)
        {
            pathsToFollowArray[r] = new ItemPathToFollow(inputPoints[routes[r].input].position, centre, outputPoints[routes[r].output].position);
        }
        nextRoute = new int[inputPoints.Count];
    }

    public override void AddItem(Item _item)
    {
        int before = itemsInCount;
        base.AddItem(_item);
        if (itemsInCount == before) return;

        int input = inputPoints.FindIndex(p => p.gridPosition == _item.entryPoint);
        _item.pathToFollowIndex = TakeRoute(input);
        _item.itemPathPosition = 0;
        SetItemInPath(_item);
        _item.gameObject.SetActive(true);
    }

    public override bool CanTakeItem(int _input = -1)
    {
        if (!base.CanTakeItem(_input)) return false;

        // The start of the input's routes must be clear of the last item that came in.
        foreach (var item in ItemsIn)
        {
            if (item.pathToFollowIndex < routes.Count && routes[item.pathToFollowIndex].input == _input && item.itemPathPosition < Gap(item)) return false;
        }
        return true;
    }

    private void FixedUpdate()
    {
        if (mode != OperatingMode.moving) return;

        float step = speed * Time.deltaTime * GameManager.Instance.playerGameSpeedMultiplier;

        // Front items first, so each keeps its gap from the one ahead after that one has moved.
        ItemsIn.Sort((a, b) => b.itemPathPosition.CompareTo(a.itemPathPosition));
        for (int i = 0; i < ItemsIn.Count; i++)
        {
            var item = ItemsIn[i];
            if (item.pathToFollowIndex >= routes.Count) continue;
            var route = routes[item.pathToFollowIndex];

            // At the end the item leaves only if the next machine takes it.
            if (item.itemPathPosition >= 1)
            {
                if (outputPoints[route.output].SendItem(item))
                {
                    RemoveItem(item);
                    totalItemsOutput++;
                    i--;
                }
                continue;
            }

            // Items ahead that leave by the same output hold this one back by the gap.
            float limit = 1;
            for (int j = 0; j < i; j++)
            {
                var ahead = ItemsIn[j];
                if (ahead.pathToFollowIndex < routes.Count && routes[ahead.pathToFollowIndex].output == route.output)
                {
                    limit = Mathf.Min(limit, ahead.itemPathPosition - Gap(item));
                }
            }

            float move = Mathf.Min(step / pathsToFollowArray[item.pathToFollowIndex].length, limit - item.itemPathPosition);
            if (move > 0) MoveItem(i, move);
        }
    }

    // Path fraction kept between the fronts of two items: the space plus the item's length.
    private float Gap(Item _item)
    {
        return minSpaceBetweenItems + _item.maxLenght / pathsToFollowArray[_item.pathToFollowIndex].length;
    }

    private int TakeRoute(int _input)
    {
        var fromInput = new List<int>();
        for (int r = 0; r < routes.Count; r++)
        {
            if (routes[r].input == _input) fromInput.Add(r);
        }
        if (fromInput.Count == 0) return 0;

        int route = fromInput[nextRoute[_input] % fromInput.Count];
        nextRoute[_input]++;
        return route;
    }
}
