using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game through the host in a fresh saves folder; tests type the host's commands.
/// </summary>
public abstract class HostTest : IDisposable
{
    protected readonly string saves = Directory.CreateTempSubdirectory("factory-").FullName;
    protected GameHost game;

    protected HostTest(string _firstScene = null)
    {
        Debug.echoToConsole = false;
        game = new GameHost(saves);
        game.Boot(_firstScene);
    }

    public void Dispose()
    {
        Directory.Delete(saves, true);
        // An exception in a frame is logged and the frame goes on, so the log must have none.
        Assert.DoesNotContain(Debug.History, l => l.StartsWith("[Exception]") || l.StartsWith("[Error]"));
    }

    // Runs the commands and fails on any error; returns what the last one printed.
    protected string Do(params string[] _lines)
    {
        string output = "";
        foreach (var line in _lines)
        {
            output = game.Run(line);
            Assert.False(output.StartsWith("error") || output.StartsWith("unknown"), $"{line}: {output}");
        }
        return output;
    }

    protected string Look() => Do("look");

    protected static T Field<T>(object _target, string _name) => (T)Scenes.FieldOf(_target, _name).GetValue(_target);

    protected static FactoryManager Factory => Field<FactoryManager>(Object.FindFirstObjectByType<BuildSystemBase>(), "factoryManager");

    protected static MachineBase MachineAt(int _x, int _z)
    {
        Factory.GetMachineGridPos(new Vector3Int(_x, 0, _z), out var machine);
        return machine;
    }

    // With construct mode on: selects the slot, points at the cell, turns to _turns quarters and clicks.
    protected void Place(int _slot, int _x, int _z, int _turns = 0)
    {
        Do($"SelectSlot{_slot}", $"cell {_x} {_z}");
        while (Field<int>(Object.FindFirstObjectByType<BuildSystemBase>(), "rotationSteps") != _turns) Do("RotateObj");
        Do("MouseActionButton 1", "MouseActionButton 0");
    }

    // Drags belts from one cell to another (slot 1 holds the belt).
    protected void DrawBelts(int _x1, int _z1, int _x2, int _z2)
    {
        Do("SelectSlot1", $"cell {_x1} {_z1}", "MouseActionButton 1", $"cell {_x2} {_z2}", "MouseActionButton 0");
    }

    protected static bool Logged(string _text) => Debug.History.Any(l => l.Contains(_text));
}
