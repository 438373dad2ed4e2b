/*
 * Drives the inventory through the host's click and drag commands and reads slots from the look
 * output, then tests the inventory's stack list directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class InventoryTests : HostTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with the inventory panel
    /// open.
    /// </summary>
    public InventoryTests() => Do("click DemoTestBuy.ShowHideInventory");

    private void Buy(int _id, int _times)
    {
        for (int i = 0; i < _times; i++) Do($"click DemoTestBuy.BuyItem {_id}");
    }

    [Fact]
    public void StackableItemsStackAndOthersTakeASlotEachUntilFull()
    {
        Buy(0, 3);
        Assert.Contains("slot 0: Wood x3", Look());
        Assert.Contains("slot 1: -", Look());

        Buy(1, 2);
        Assert.Contains("slot 1: Sword x1", Look());
        Assert.Contains("slot 2: Sword x1", Look());

        // Slot 0 tops out at four Wood, so the fifth and sixth go to the first empty slot, 3.
        Buy(0, 2);
        Assert.Contains("slot 0: Wood x4", Look());
        Assert.Contains("slot 3: Wood x1", Look());
        Assert.False(Logged("could not be added"));
        // All four slots are now taken, so this Sword is refused and logged.
        Buy(1, 1);
        Assert.True(Logged("Item Sword could not be added to the inventory"));

        Do("click DemoTestBuy.ShowHideInventory");
        Assert.Contains("panels: none", Look());
        // Closed by the toggle, the inventory is out of the history: Exit opens the in-game menu.
        Do("Exit");
        Assert.Contains("panels: inGameMenu", Look());
    }

    [Fact]
    public void DraggingOntoTheSameItemFillsItUpAndOntoAnotherChangesNothing()
    {
        Buy(0, 6);
        Buy(1, 1);
        // Six Wood were split 4 and 2; dragging the 4 onto the 2 fills slot 1 to four and leaves 2
        // behind.
        Do("drag 0 1");
        Assert.Contains("slot 0: Wood x2", Look());
        Assert.Contains("slot 1: Wood x4", Look());

        // Wood dropped on a Sword moves nothing.
        Do("drag 0 2");
        Assert.Contains("slot 0: Wood x2", Look());
        Assert.Contains("slot 2: Sword x1", Look());

        Do("drag 2 3");
        Assert.Contains("slot 2: -", Look());
        Assert.Contains("slot 3: Sword x1", Look());
    }

    [Fact]
    public void InventoryAddItemFillsAStackThenOpensTheNext()
    {
        var inventory = new GameObject("inventory").AddComponent<Inventory>();
        inventory.AddItem(typeof(int), 150);
        inventory.AddItem(typeof(int), 60);
        inventory.AddItem(typeof(string), 5);
        var stacks = Field<List<(Type, int)>>(inventory, "_inventory");
        Assert.Equal(new[] { (typeof(int), 100), (typeof(int), 100), (typeof(int), 10), (typeof(string), 5) }, stacks);

        // 150 then 60 gave stacks of 100, 100 and 10; the 5000 would need dozens more stacks, yet
        // the list stops at ten entries.
        inventory.AddItem(typeof(int), 5000);
        Assert.Equal(10, stacks.Count);
    }
}
