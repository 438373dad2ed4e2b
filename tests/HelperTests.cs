/*
 * Checks small helpers through the booted host: grid rounding and its reverse, symmetric string
 * encryption, renderer bounds, the recent-saves list ordered by Unix seconds, the object pool's
 * reuse of returned objects, and a rotation driven by engine time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HelperTests : HostTest
{
    [Fact]
    public void UtilsRoundCellsHalfToEvenAndEncryptionIsItsOwnInverse()
    {
        // 20 / 8 = 2.5 rounds to the even 2 and 28 / 8 = 3.5 rounds to the even 4, so rounding
        // halves away from zero would give x = 3 and fail.
        Assert.Equal(new Vector3Int(2, 0, 4), Utils.WorldToGridCell(new Vector3(20, 0, 28), 8));
        // The reverse is a plain multiply, so cell (2, 4) maps to (16, 32) rather than back to
        // (20, 28).
        Assert.Equal(new Vector3(16, 0, 32), Utils.GridCellToWorld(new Vector3Int(2, 0, 4), 8));
        string secret = Utils.EncryptDecrypt("factory", "key");
        Assert.NotEqual("factory", secret);
        Assert.Equal("factory", Utils.EncryptDecrypt(secret, "key"));
        // An empty key leaves the text unchanged.
        Assert.Equal("plain", Utils.EncryptDecrypt("plain", ""));

        var box = new GameObject("box");
        var part = new GameObject("part").AddComponent<MeshRenderer>();
        part.transform.SetParent(box.transform);
        part.transform.position = new Vector3(4, 1, 4);
        part.transform.localScale = new Vector3(8, 2, 8);
        // The bounds come from the child renderer, so their size equals the child's scale.
        Assert.Equal(new Vector3(8, 2, 8), Utils.getBounds(box).size);
    }

    [Fact]
    public void LastSavesGivesTheNewestThenOlderOnes()
    {
        var saves = ScriptableObject.CreateInstance<LastSavesSO>();
        saves.savesData = new List<LevelSave>();
        Assert.Null(saves.getMostRecent());
        saves.add("old");
        saves.add("new");
        saves.savesData[0].UnixTimeSaved = 1000;
        saves.savesData[1].UnixTimeSaved = 2000;
        Assert.Equal("new", saves.getMostRecent());
        Assert.Equal("old", saves.getMostRecent(1));
        // An index equal to the number of saves gives the newest again.
        Assert.Equal("new", saves.getMostRecent(2));

        // Saved in Unix seconds, so saves a month apart still sort the right way round.
        saves.savesData.Clear();
        saves.add("june");
        Assert.InRange(saves.savesData[0].UnixTimeSaved, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        saves.add("july");
        // 31 * 24 * 3600 = 2,678,400 seconds later, so the July save must sort as newer.
        saves.savesData[1].UnixTimeSaved = saves.savesData[0].UnixTimeSaved + 31 * 24 * 3600;
        Assert.Equal("july", saves.getMostRecent());
        Assert.Equal("june", saves.getMostRecent(1));
    }

    [Fact]
    public void ThePoolHidesAReturnedItemAndGivesItBack()
    {
        var ore = ObjectPool.Instance.Get<Item>("Ore");
        ObjectPool.Instance.Return(ore);
        Assert.False(ore.gameObject.activeSelf);
        // The pool hands back the instance it hid instead of making a new one.
        Assert.Same(ore, ObjectPool.Instance.Get<Item>("Ore"));
        // An object the pool never made is left as it is.
        ObjectPool.Instance.Return(new GameObject("stray").transform);
    }

    [Fact]
    public void RotateTurnsTenDegreesASecond()
    {
        var turning = new GameObject("turning").AddComponent<Rotate>();
        Engine.Run(2);
        Assert.Equal(20f, turning.transform.eulerAngles.y, 1);
    }
}
