/*
 * Builds small factories through the host's command strings and checks placement rules, port
 * links, belt routing, item flow, destruction, game speed, and saving and loading, reading the
 * machines' private fields through Field. In Place(kind, x, z, turns), kind 2 sends items, kind 3
 * is the Destroyer, and one turn gives a yaw of 90 degrees. Flow counters are sampled before and
 * after a wait, so only their growth is compared. ResaveTests boots a second host on a folder that
 * holds one save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class FactoryTests : HostTest
{
    /// <summary>
    /// Each test starts in construct mode; toggling it again switches it off and drops the preview.
    /// </summary>
    public FactoryTests() => Do("ConstructModeToggle");

    private static int Sent(int _x, int _z) => Field<int>(MachineAt(_x, _z), "totalItemsOutput");

    // Counts from 1; each item taken in adds one.
    private static int Taken(int _x, int _z) => Field<int>(MachineAt(_x, _z), "totalItemsInput") - 1;

    private static OutputPoint OutputOf(int _x, int _z) => Field<List<OutputPoint>>(MachineAt(_x, _z), "outputPoints")[0];

    [Fact]
    public void PlacedPortToPortTheExtractorFeedsTheDestroyerUntilItIsDestroyed()
    {
        Place(2, 2, 3);
        Place(3, 3, 3);
        // Placed side by side, the sender's output at 2 3 is linked straight to the destroyer's
        // input at 3 3, with no belt between them.
        Assert.Same(Field<List<InputPoint>>(MachineAt(3, 3), "inputPoints")[0], OutputOf(2, 3).connectedTo);

        Do("wait 3");
        int sent = Sent(2, 3);
        Assert.True(sent > 3, $"sent {sent}");
        // The destroyer may trail by one item still in flight, and it holds no more than one.
        Assert.True(Taken(3, 3) >= sent - 1);
        Assert.True(MachineAt(3, 3).itemsInCount <= 1);

        // The game speed scales the factory.
        Do("click GameManager.SetGlobalSpeedMultiplier 2", "wait 3");
        // At double speed, more items leave over the next three seconds than in the first three.
        Assert.True(Sent(2, 3) - sent > sent, $"{sent} then {Sent(2, 3)}");

        Do("ConstructModeToggle", "DestructionModeToggle", "cell 3 3", "MouseActionButton 1", "MouseActionButton 0");
        Assert.Null(MachineAt(3, 3));
        // Once the destroyer is removed, the sender's output is unlinked and its count stops
        // growing.
        Assert.Null(OutputOf(2, 3).connectedTo);
        sent = Sent(2, 3);
        Do("wait 2");
        Assert.Equal(sent, Sent(2, 3));
    }

    [Fact]
    public void ThePreviewFollowsTheMouseCellAndGoesOffGridOrWithConstructMode()
    {
        var buildSystem = Object.FindFirstObjectByType<BuildSystemBase>();
        MachineBase Preview() => Field<MachineBase>(buildSystem, "preview");
        Do("SelectSlot2", "cell 4 4", "RotateObj");
        // Cells are 8 units apart: cells 4 4 and 1 1 differ by 3 on each axis, and their previews
        // by 24 units.
        Assert.Equal(new Vector3(32, 0, 40), Preview().transform.position);
        Assert.Single(Preview().GetComponentsInChildren<DirectionalArrow>());
        Assert.Null(MachineAt(4, 4));

        // Cell -3 4 lies off the grid, so there is no preview until a grid cell is hovered.
        Do("cell -3 4");
        Assert.Null(Preview());
        Do("cell 1 1");
        Assert.Equal(new Vector3(8, 0, 16), Preview().transform.position);
        Do("ConstructModeToggle");
        Assert.Null(Preview());

        // A cell marker told its sides before it wakes shows the same arrows.
        var holder = new GameObject("holder");
        holder.SetActive(false);
        var marker = Object.Instantiate(Field<SelectionCell>(buildSystem, "selectionCellPrefab"), holder.transform);
        marker.SetIndicators(new CellInputOutput { top = ConnectionType.output });
        holder.SetActive(true);
        Assert.Single(marker.top.GetComponentsInChildren<DirectionalArrow>(true));
    }

    [Fact]
    public void BeltsAreRoutedAroundAMachineInTheWay()
    {
        Place(2, 2, 3);
        Place(3, 6, 3);
        Place(3, 4, 3, 2);
        DrawBelts(3, 3, 5, 3);
        // The destroyer at 4 3 blocks the straight line from 3 3 to 5 3, so the route goes round
        // it with five belts instead of three.
        Assert.Equal(5, Factory.constructedMachines.Count(m => m.machineName.StartsWith("Belt")));
        Do("wait 8");
        Assert.True(Taken(6, 3) > 2, $"destroyer took {Taken(6, 3)}");

        // A cell closed in on every side has no route to it.
        Place(3, 9, 10);
        Place(3, 10, 9);
        Place(3, 11, 10);
        Place(3, 10, 11);
        DrawBelts(8, 8, 10, 10);
        // Four destroyers fill the cells beside 10 10, so the drawing builds nothing, not even at
        // the start cell 8 8.
        Assert.Null(MachineAt(8, 8));
    }

    [Fact]
    public void PlacementIsCheckedForOccupiedCellsTheGridAndFacingPorts()
    {
        Place(2, 2, 3, 1);
        Assert.Equal(90, Mathf.RoundToInt(MachineAt(2, 3).transform.eulerAngles.y));
        Place(3, 2, 3);
        Assert.True(Logged("occupied 1"));

        // A machine beside one whose ports face elsewhere fits; output facing output does not.
        Place(2, 5, 5);
        Place(2, 5, 6);
        Assert.NotNull(MachineAt(5, 6));
        // An unturned sender's output faces the next x cell, as the link from 2 3 to 3 3 shows.
        // Turned two steps, the sender at 6 5 faces back at 5 5, whose output faces it, while the
        // output at 5 6 faces neither.
        Place(2, 6, 5, 2);
        Assert.True(Logged("incompatible connections 1"));
        Assert.Null(MachineAt(6, 5));

        // With the overlap modifier a machine replaces a belt.
        DrawBelts(8, 8, 9, 8);
        Do("ModifierOverlap 1");
        // Overlap is still on, so the destroyer takes the belt's cell at 8 8.
        Place(3, 8, 8);
        Assert.Equal("Destroyer", MachineAt(8, 8).uniqueName);

        // With 8-unit cells, x 160 is cell 20; a hotbar machine made there and passed straight to
        // the grid check gets an outOfGrid count of 1.
        var outside = Object.Instantiate(Field<MachineBase[]>(Object.FindFirstObjectByType<BuildSystemBase>(), "hotbar")[3], new Vector3(20 * 8, 0, 8), Quaternion.identity);
        Factory.PlaceItemInGrid(outside, out PlacementResult result);
        Assert.False(result.canBePlaced);
        Assert.Equal(1, result.outOfGrid);
    }

    [Fact]
    public void BeltsCarryItemsFromTheExtractorThroughATurnToTheDestroyer()
    {
        Place(2, 2, 3);
        Place(3, 5, 4, 3);
        DrawBelts(3, 3, 5, 3);
        Assert.Equal("Belt-simpleNONI", MachineAt(4, 3).uniqueName);
        // The destroyer at 5 4 is off the line, so the route ends with a turn piece at 5 3 after a
        // straight one at 4 3.
        Assert.Equal("Belt-turn1bONNI", MachineAt(5, 3).uniqueName);

        Do("wait 2");
        Assert.True(MachineAt(3, 3).itemsInCount + MachineAt(4, 3).itemsInCount > 0);
        Do("wait 4");
        Assert.True(Taken(5, 4) > 2, $"destroyer took {Taken(5, 4)}");
    }

    [Fact]
    public void ItemsQueueWithTheirGapWhereTheBeltsEnd()
    {
        Place(2, 2, 3);
        DrawBelts(3, 3, 4, 3);
        Do("wait 8");
        var items = MachineAt(4, 3).ItemsIn.OrderByDescending(i => i.itemPathPosition).ToList();
        Assert.True(items.Count >= 2);
        // With nothing after 4 3, items stop: the front one waits at path position 1, the next
        // sits 0.3 to 0.45 behind it, and the queue reaches back onto 3 3.
        Assert.Equal(1f, items[0].itemPathPosition);
        float gap = items[0].itemPathPosition - items[1].itemPathPosition;
        Assert.InRange(gap, 0.3f, 0.45f);
        Assert.True(MachineAt(3, 3).itemsInCount > 0);
    }

    [Fact]
    public void MergeAndSplitterBeltsJoinAndShareTheStreams()
    {
        // Two extractors into a merge belt, then a splitter between two destroyers.
        Place(2, 2, 3);
        // The sender at 3 2, turned three steps, and the one at 2 3 both feed 3 3, which becomes a
        // merge belt. The one-cell belt at 3 4, between the destroyers at 4 4 and 3 5, becomes a
        // splitter.
        Place(2, 3, 2, 3);
        DrawBelts(3, 3, 3, 3);
        Assert.Equal("Belt-merge2bIONI", MachineAt(3, 3).uniqueName);
        Place(3, 4, 4);
        Place(3, 3, 5, 3);
        DrawBelts(3, 4, 3, 4);
        // The ?? gives a readable "none" in the failure message when no belt was built at 3 4.
        Assert.Equal("Belt-splitter2bOINO", MachineAt(3, 4)?.uniqueName ?? "none");

        Do("wait 8");
        Assert.True(Sent(2, 3) > 3 && Sent(3, 2) > 3, $"{Sent(2, 3)} and {Sent(3, 2)}");
        Assert.True(Taken(4, 4) > 1 && Taken(3, 5) > 1, $"{Taken(4, 4)} and {Taken(3, 5)}");
    }

    [Fact]
    public void WithOverlapARouteCrossesABeltAndDestructionStopsTheFlow()
    {
        Place(2, 2, 3);
        Place(3, 7, 3);
        DrawBelts(3, 3, 6, 3);
        Place(2, 4, 1, 3);
        Place(3, 4, 5, 3);
        Do("ModifierOverlap 1");
        // The second route, along x 4 from 4 2 to 4 4, crosses the first at 4 3, which overlap
        // turns into a cross belt.
        DrawBelts(4, 2, 4, 4);
        Do("ModifierOverlap 0");
        Assert.Equal("Belt-crossOOII", MachineAt(4, 3).uniqueName);

        Do("wait 8");
        Assert.True(Taken(7, 3) > 2 && Taken(4, 5) > 2, $"{Taken(7, 3)} and {Taken(4, 5)}");

        Do("ConstructModeToggle", "DestructionModeToggle", "cell 5 3", "MouseActionButton 1", "MouseActionButton 0");
        Assert.Null(MachineAt(5, 3));
        int taken = Taken(7, 3);
        Do("wait 4");
        // After the belt at 5 3 goes, at most two items already past it still reach 7 3.
        Assert.InRange(Taken(7, 3) - taken, 0, 2);
    }

    [Fact]
    public void ASavedLayoutComesBackWithItsItemsAndTheView()
    {
        Place(2, 2, 3);
        Place(3, 6, 3);
        DrawBelts(3, 3, 5, 3);
        // Speed 0 holds the items where they are while saving and after loading.
        Do("ConstructModeToggle", "wait 3", "click GameManager.SetGlobalSpeedMultiplier 0", "MoveKeyboard 0 1", "wait 0.5", "MoveKeyboard 0 0");
        int items = MachineAt(3, 3).itemsInCount + MachineAt(4, 3).itemsInCount + MachineAt(5, 3).itemsInCount;
        Vector3 rig = CameraManager.Instance.transform.position;
        // The same frozen layout is saved twice, first as layout and then as other, and the menu
        // is closed.
        Do("SaveLoadUI", "type layout", "click UIManager.SaveLoadMenuSaveBtn", "wait 0.1", "type other", "click UIManager.SaveLoadMenuSaveBtn", "Exit");

        // A destruction drag from 2 3 to 6 3 clears every machine, and the view goes back to the
        // start.
        Do("ResetPlayerPosition", "DestructionModeToggle", "cell 2 3", "MouseActionButton 1", "cell 6 3", "MouseActionButton 0");
        Assert.Empty(Factory.constructedMachines);

        Do("SaveLoadUI");
        string list = Look();
        // The newest save is listed first: other, saved second, is row 0.
        Assert.True(list.IndexOf("save 0: other") >= 0 && list.IndexOf("save 1: layout") > 0, list);
        // A name that is another existing save is refused.
        string before = File.ReadAllText(Path.Combine(saves, "layout.fact"));
        Do("type layout", "click UIManager.SaveLoadMenuSaveBtn");
        Assert.Equal(before, File.ReadAllText(Path.Combine(saves, "layout.fact")));

        // Row 1 is layout; loading it must bring back the five machines, the items on the belts,
        // the view and the link from 3 3 to 4 3.
        Do("row 1", "click UIManager.SaveLoadMenuLoadBtn", "wait 1.5");
        Assert.Equal("Belt-simpleNONI", MachineAt(4, 3).uniqueName);
        Assert.NotNull(MachineAt(6, 3));
        Assert.Equal(5, Factory.constructedMachines.Count);
        Assert.Equal(items, MachineAt(3, 3).itemsInCount + MachineAt(4, 3).itemsInCount + MachineAt(5, 3).itemsInCount);
        Assert.Equal(rig, CameraManager.Instance.transform.position);
        Assert.Same(Field<List<InputPoint>>(MachineAt(4, 3), "inputPoints")[0], OutputOf(3, 3).connectedTo);

        // Continue from the main menu loads the last save.
        Do("QuitGame", "click UIManager.MainMenuContinueBtn x", "wait 1.5");
        Assert.NotNull(MachineAt(6, 3));
    }
}

public class ResaveTests : HostTest
{
    [Fact]
    public void LoadAndResaveAllSavesEachSaveAgain()
    {
        Do("SaveLoadUI", "type one", "click UIManager.SaveLoadMenuSaveBtn");
        var written = File.GetLastWriteTimeUtc(Path.Combine(saves, "one.fact"));

        // A second host on the same save folder, with its flag set, loads and resaves the one save
        // by itself; the later write time shows that the file was rewritten.
        game = new GameHost(saves, true);
        game.Boot();
        Do("wait 13");
        Assert.True(Logged("Loaded: one 0 / 1"));
        Assert.True(Logged("Saved: one"));
        Assert.True(File.GetLastWriteTimeUtc(Path.Combine(saves, "one.fact")) > written);
    }
}
