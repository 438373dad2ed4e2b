using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The engine's part: boots the scenes, runs the frames and turns typed commands into the input and
/// clicks a player would give. Run returns what the command prints.
/// </summary>
public class GameHost
{
    public const string Help = @"commands:
  <Action> [value] [value]   an input action sent through PlayerInput as On<Action>, e.g.
                             ConstructModeToggle, SelectSlot2, RotateObj, MouseActionButton 1,
                             MoveKeyboard 0 1, Zoom 1, Exit, QuitGame, SaveLoadUI, ShowGrid
  cell X Z                   point the mouse at grid cell X Z
  key KEY 0|1                hold or release a keyboard key (e.g. LeftShift)
  click Type.Method [arg]    a UI button: a public method of a UI component, e.g.
                             click UIManager.MainMenuNewGameBtn 2-MainScene
  row N                      click row N of the save list
  slider FIELD VALUE         set an options slider (optionsMoveSpeedSlider ...)
  type [TEXT]                set the save file name field
  drag FROM TO               drag the inventory item of slot FROM onto slot TO
  wait SECONDS               run frames for that long
  look                       print what the screen shows
  help";

    private readonly string savesFolder;
    private readonly bool resave;
    public bool quit => Application.isQuitting;

    public GameHost(string _savesFolder, bool _resave = false)
    {
        savesFolder = _savesFolder;
        resave = _resave;
    }

    /// <summary>
    /// Starts as the engine does with scene 0, or with another scene as opening it in the editor.
    /// </summary>
    public void Boot(string _firstScene = null)
    {
        Engine.Reset();
        Application.persistentDataPath = savesFolder;
        Scenes.Register(resave);
        if (_firstScene == null) SceneManager.LoadScene(0);
        else SceneManager.LoadScene(_firstScene);
        Engine.Run(3f);
    }

    public string Run(string _line)
    {
        var words = _line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        try
        {
            string output = Command(words[0], words.Skip(1).ToArray());
            Engine.Frame();
            return output;
        }
        catch (Exception exception)
        {
            return $"error: {exception.GetBaseException().Message}\n";
        }
    }

    private string Command(string _name, string[] _args)
    {
        switch (_name)
        {
            case "help":
                return Help + "\n";
            case "look":
                return Look();
            case "wait":
                Engine.Run(Number(_args[0]));
                return "";
            case "cell":
                Input.mousePosition = Camera.main.WorldToScreenPoint(
                    new Vector3((Number(_args[0]) + 0.5f) * Scenes.CellSize, 0, (Number(_args[1]) + 0.5f) * Scenes.CellSize));
                Object.FindFirstObjectByType<PlayerInput>().Send("MouseMove", Vector2.zero);
                return "";
            case "key":
                Input.SetKey(Enum.Parse<KeyCode>(_args[0]), _args.Length < 2 || _args[1] != "0");
                return "";
            case "click":
                Click(_args[0], _args.Length > 1 ? string.Join(" ", _args.Skip(1)) : null);
                return "";
            case "row":
                SaveRows()[(int)Number(_args[0])].OnClick();
                return "";
            case "slider":
                ((Slider)Field(UI, _args[0])).value = Number(_args[1]);
                return "";
            case "type":
                ((TMP_InputField)Field(UI, "fileNameOutput")).text = string.Join(" ", _args);
                return "";
            case "drag":
                Drag((int)Number(_args[0]), (int)Number(_args[1]));
                return "";
        }

        var player = Object.FindFirstObjectByType<PlayerInput>();
        if (player == null || typeof(PlayerMovement).GetMethod("On" + _name) == null) return $"unknown command: {_name} (try help)\n";
        player.Send(_name, Value(_args));
        return "";
    }

    private static float Number(string _text) => float.Parse(_text, CultureInfo.InvariantCulture);

    // No value is a press; one number a float (0 is a release); two a Vector2.
    private static object Value(string[] _args)
    {
        if (_args.Length == 0) return true;
        if (_args.Length == 1) return Number(_args[0]);
        return new Vector2(Number(_args[0]), Number(_args[1]));
    }

    private static UIManager UI => UIManager.Instance;

    private static object Field(object _target, string _field) => Scenes.FieldOf(_target, _field).GetValue(_target);

    // A Button calls a public method of a component with the argument set on it.
    private static void Click(string _target, string _argument)
    {
        var parts = _target.Split('.');
        var type = typeof(GameManager).Assembly.GetType(parts[0]) ?? throw new ArgumentException($"no component {parts[0]}");
        var component = typeof(Object).GetMethod("FindFirstObjectByType").MakeGenericMethod(type).Invoke(null, null) ?? throw new ArgumentException($"no active {parts[0]}");
        var method = type.GetMethod(parts[1], BindingFlags.Instance | BindingFlags.Public) ?? throw new ArgumentException($"no method {parts[1]}");
        var parameters = method.GetParameters();
        object[] arguments = parameters.Length == 0 ? new object[0]
            : new[] { Convert.ChangeType(_argument ?? "", parameters[0].ParameterType, CultureInfo.InvariantCulture) };
        method.Invoke(component, arguments);
    }

    private static List<ItemFileName> SaveRows()
    {
        var content = (GameObject)Field(UI, "scrollViewContentObject");
        return content.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<ItemFileName>()).ToList();
    }

    private static InventorySlot[] Slots() => Object.FindFirstObjectByType<InventoryManager>().inventorySlots;

    // The event system's part of a drag: begin on the item, drop on the slot under the pointer, end.
    private static void Drag(int _from, int _to)
    {
        var slots = Slots();
        var item = slots[_from].GetComponentInChildren<InventoryItem>() ?? throw new ArgumentException($"slot {_from} is empty");
        var pointer = new PointerEventData { pointerDrag = item.gameObject };
        item.OnBeginDrag(pointer);
        item.OnDrag(pointer);
        slots[_to].OnDrop(pointer);
        item.OnEndDrag(pointer);
    }

    private static string Look()
    {
        var text = new StringBuilder();
        var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
        text.AppendLine("scenes: " + string.Join(", ", scenes));
        if (UI == null) return text.ToString();

        bool Open(string _panel) => ((GameObject)Field(UI, _panel)).activeSelf;
        var panels = typeof(UIManager).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(f => f.FieldType == typeof(GameObject) && f.Name.EndsWith("UI") && f.Name != "gameInfoUI" && Open(f.Name))
            .Select(f => f.Name.Substring(0, f.Name.Length - 2));
        text.AppendLine("panels: " + string.Join(", ", panels.DefaultIfEmpty("none")));

        if (Open("mainMenuUI"))
        {
            text.AppendLine("main menu: " + (((GameObject)Field(UI, "mainMenuContinue")).activeSelf ? "Continue, " : "") + "New Game, Quit");
        }
        if (Open("optionsMenuUI"))
        {
            foreach (var slider in new[] { "optionsMoveSpeedSlider", "optionsRotationSpeedSlider", "optionsZoomSpeedSlider", "optionsGameSpeedSlider" })
            {
                text.AppendLine($"  {slider} {((Slider)Field(UI, slider)).value.ToString(CultureInfo.InvariantCulture)}");
            }
        }
        if (Open("saveLoadUI"))
        {
            var rows = SaveRows();
            for (int i = 0; i < rows.Count; i++)
            {
                text.AppendLine($"  save {i}: {((TextMeshProUGUI)Field(rows[i], "fileName")).text}  {((TextMeshProUGUI)Field(rows[i], "lastSave")).text}");
            }
            text.AppendLine($"  file name: \"{((TMP_InputField)Field(UI, "fileNameOutput")).text}\"");
        }
        if (Open("playerInventoryUI"))
        {
            var slots = Slots();
            for (int i = 0; i < slots.Length; i++)
            {
                var item = slots[i].GetComponentInChildren<InventoryItem>();
                text.AppendLine($"  slot {i}: " + (item == null ? "-" : $"{item.itemSO.itemName} x{item.count}"));
            }
        }
        if (Open("gameInfoUI"))
        {
            text.AppendLine("info: mouse cell " + ((TextMeshProUGUI)Field(UI, "infoPositionText")).text);
        }

        var buildSystem = Object.FindFirstObjectByType<BuildSystemBase>();
        if (buildSystem != null)
        {
            var factory = (FactoryManager)Field(buildSystem, "factoryManager");
            var machines = factory.gridOccupancy.Where(c => c.Value.machineInCell != null).GroupBy(c => c.Value.machineInCell);
            foreach (var machine in machines)
            {
                var cells = string.Join(" ", machine.Select(c => $"({c.Key.x},{c.Key.z})"));
                var items = string.Join(" ", machine.Key.ItemsIn.Select(i => $"{i.itemName}@{i.itemPathPosition.ToString("0.00", CultureInfo.InvariantCulture)}"));
                text.AppendLine($"machine {machine.Key.uniqueName} cells {cells} rotation {Mathf.RoundToInt(machine.Key.transform.eulerAngles.y)} items {machine.Key.itemsInCount} {items}".TrimEnd());
            }
        }
        if (CameraManager.Instance != null)
        {
            CameraManager.Instance.GetPositionRotation(out var rigPos, out var rigRot, out var camPos, out var camRot);
            text.AppendLine($"camera: rig {rigPos} yaw {Mathf.RoundToInt(rigRot.eulerAngles.y)} camera {camPos} pitch {Mathf.RoundToInt(camRot.x)}");
        }
        return text.ToString();
    }
}
