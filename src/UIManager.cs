/*
 * UIManager is a scene-surviving singleton that shows one menu panel at a time. It tracks a
 * history stack of UI states: SetUIState pushes the new state, recomputes the public visibility
 * flags, raises OnChangeUIState, and SyncUIState then turns the panels on or off and refills the
 * menu being opened. ReturnFromCurrentUI pops that history to go back, and the button handlers
 * hand saving, loading and scene changes to GameManager, SaveSystem and SceneLoader. Utils is a
 * set of static helpers: flat world-space text and grid number labels, renderer bounds, debug box
 * drawing, a repeating-key XOR string transform, grid/world conversion and CSV export by
 * reflection.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Each options slider value times its multiplier gives the GameManager setting, and the
    /// setting divided by it places the slider; e.g. a move slider at 2 gives a move speed of 3.
    /// </summary>
    [Header("Options Multipliers")]

    [SerializeField] float optionsMoveSpeedMult = 1.5f;
    /// <summary>
    /// This and the next two rotation multipliers all scale the single rotation slider.
    /// </summary>
    [SerializeField] float optionsKeyBoardHorRotSpeedMult = 3.5f;
    [SerializeField] float optionsMouseHorRotSpeedMult = 250;
    [SerializeField] float optionsVerRotSpeedMult = .5f;
    [SerializeField] float optionsZoomSpeedMult = 25;
    [SerializeField] float optionsGameSpeedMult = 5;

    [Header("UI Components")]
    [SerializeField]
    GameObject mainMenuUI;
    [SerializeField]
    GameObject inGameMenuUI;
    [SerializeField]
    GameObject playerInventoryUI;
    [SerializeField]
    GameObject containerInventoryUI;
    [SerializeField]
    GameObject optionsMenuUI;
    [SerializeField]
    GameObject gameInfoUI;
    [SerializeField]
    GameObject saveLoadUI;
    [SerializeField]
    GameObject keyMappingsUI;
    [SerializeField]
    GameObject loadingUI;

    [Header("Main Menu Buttons")]
    [SerializeField]
    GameObject mainMenuContinue;

    [Header("Options Sliders")]
    [SerializeField]
    Slider optionsMoveSpeedSlider;
    [SerializeField]
    Slider optionsRotationSpeedSlider;
    [SerializeField]
    Slider optionsZoomSpeedSlider;
    [SerializeField]
    Slider optionsGameSpeedSlider;

    [Header("Save Load Elements")]
    [SerializeField]
    TextMeshProUGUI infoPositionText;
    [SerializeField]
    GameObject scrollViewContentObject;
    /// <summary>
    /// Template row that is cloned under scrollViewContentObject when there are more save files
    /// than existing rows.
    /// </summary>
    [SerializeField]
    ItemFileName scrollViewItem;
    [SerializeField]
    TMP_InputField fileNameOutput;

    public static UIManager Instance { get; private set; }

    public enum UIState
    {
        none,
        main,
        inGame,
        options,
        playerInventory,
        playerAndContainerInventory,
        saveLoad,
        keyMappings,
        loading,
    }

    /// <summary>
    /// History of shown states; whenever the current state is not none, its top is that state, and
    /// it can hold the same state twice in a row (see ReturnFromCurrentUI).
    /// </summary>
    private Stack<UIState> uiStateStack = new Stack<UIState>();
    private UIState currentUIState;

    /// <summary>
    /// Flags mirror currentUIState, except isShowingGameInfo, which only ToggleGameInfo changes;
    /// they are public, so inspector values feed Start.
    /// </summary>
    public bool isShowingMainMenu, isShowingInGameMenu, isShowingOptionsMenu, isShowingPlayerInventory, isShowingPlayerAndContainerInventory,
        isShowingGameInfo = true, isShowingLoadSave, isShowingKeyMappings, isShowingLoading;

    public Action<bool> OnToggleShowHideLoadSave;
    /// <summary>
    /// Raised by SetUIState with the new state, including none, after the flags are updated but
    /// before the panels are toggled.
    /// </summary>
    public Action<UIState> OnChangeUIState;

    private void Awake()
    {
        // A second copy removes only this component and returns before DontDestroyOnLoad, so
        // Instance keeps pointing at the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        else
        {
            Instance = this;
        }

        DontDestroyOnLoad(gameObject);
    }

    public void Start()
    {
        // Applies the flags as first set; with the field defaults only the game info panel starts
        // active.
        mainMenuUI.SetActive(isShowingMainMenu);
        inGameMenuUI.SetActive(isShowingInGameMenu);
        optionsMenuUI.SetActive(isShowingOptionsMenu);
        playerInventoryUI.SetActive(isShowingPlayerInventory);
        containerInventoryUI.SetActive(isShowingPlayerAndContainerInventory);
        gameInfoUI.SetActive(isShowingGameInfo);
        saveLoadUI.SetActive(isShowingLoadSave);
        keyMappingsUI.SetActive(isShowingKeyMappings);
        loadingUI.SetActive(isShowingLoading);
    }

    #region UI State Management

    public void ShowUI(UIState state)
    {
        // Skip if already this state
        if (state == currentUIState)
            return;

        // If requesting "none", clear the whole UI history
        if (state == UIState.none)
        {
            ClearUI();
            return;
        }

        SetUIState(state);
    }

    /// <summary>
    /// The first check only applies when nothing is open and the history is empty, which sends the
    /// player to the in-game menu instead of popping an empty stack.
    /// </summary>
    public void ReturnFromCurrentUI()
    {
        if (uiStateStack.Count == 0 && currentUIState == UIState.none)
        {
            ShowUI(UIState.inGame);
            return;
        }

        // Pop the last state
        uiStateStack.Pop();

        // Pop any additional states of the same type
        while (uiStateStack.Count > 0 && uiStateStack.Peek() == currentUIState)
        {
            // SetUIState pushes the state it goes back to, so entries pile up: with [inGame] and
            // options opened, back gives [inGame, inGame]; the next back pops one and this loop
            // pops the other, leaving the stack empty and the state none.
            uiStateStack.Pop();
        }

        // If there are no more states, return to "none"
        if (uiStateStack.Count == 0)
        {
            SetUIState(UIState.none);
            return;
        }

        // Switch to the last state in the stack
        SetUIState(uiStateStack.Peek());
    }

    /// <summary>
    /// Resets to none with an empty history, which is the state where ReturnFromCurrentUI opens the
    /// in-game menu.
    /// </summary>
    public void ClearUI()
    {
        uiStateStack.Clear();
        SetUIState(UIState.none);
    }

    #endregion

    #region UI button triggers

    public void ShowOptionsMenu()
    {
        ShowUI(UIState.options);
    }

    public void ShowLoadSaveMenu()
    {
        ShowUI(UIState.saveLoad);
    }

    public void ShowMainMenu()
    {
        ShowUI(UIState.main);
    }

    public void ShowKeyMappings()
    {
        // Calls SetUIState directly rather than ShowUI; for a non-none state the result is the
        // same.
        SetUIState(UIState.keyMappings);
    }

    public void ShowLoading()
    {
        SetUIState(UIState.loading);
    }

    #endregion

    #region UI button functions

    /// <summary>
    /// Loads the session named by playerLastSave; sceneName plays no part here.
    /// </summary>
    public void MainMenuContinueBtn(string sceneName)
    {
        GameManager.Instance.startNewGame = false;
        SceneLoader.Instance.LoadSession(GameManager.Instance.playerLastSave);
    }

    /// <summary>
    /// startNewGame is set before the load starts, so it is already in place while the scene loads.
    /// </summary>
    public void MainMenuNewGameBtn(string sceneName)
    {
        GameManager.Instance.startNewGame = true;
        SceneLoader.Instance.LoadScene(sceneName);
    }

    public void MainMenuQuitBtn()
    { 
        Application.Quit();
    }

    public void OptionsMenuApplyBtn()
    {
        OptionsRefreshValues();
        SaveSystem.Instance.SavePlayerPrefs();
    }

    public void SaveLoadMenuSaveBtn()
    {
        string fileToSaveAs = fileNameOutput.text;
        GameManager.Instance.playerLastSave = fileToSaveAs;
        // playerLastSave is updated before SavePlayerPrefs runs; the session name comes straight
        // from the input field.
        SaveSystem.Instance.SaveGameSession(fileToSaveAs, false);
        SaveSystem.Instance.SavePlayerPrefs();
    }

    public void SaveLoadMenuLoadBtn()
    {
        // An empty file name does nothing; otherwise the name becomes the last save before the
        // session loads.
        if (fileNameOutput.text != "")
        {
            string fileToSaveAs = fileNameOutput.text;
            GameManager.Instance.startNewGame = false;
            GameManager.Instance.playerLastSave = fileToSaveAs;
            SceneLoader.Instance.LoadSession(fileToSaveAs);
            SaveSystem.Instance.SavePlayerPrefs();
        }
    }

    public void ToggleGameInfo()
    {
        isShowingGameInfo = !isShowingGameInfo;
        gameInfoUI.SetActive(isShowingGameInfo);
    }

    public void UpdateInfoMousePosition(string text)
    {
        infoPositionText.text = text;
    }
    #endregion

    /// <summary>
    /// Same-state requests return early, so nothing is pushed, no event is raised and no menu is
    /// refilled when a state is requested again.
    /// </summary>
    private void SetUIState(UIState state)
    {
        // Skip if already this state
        if (state == currentUIState)
            return;

        // Add the state to the stack
        if (state != UIState.none)
        {
            uiStateStack.Push(state);
        }

        // Update the state
        currentUIState = state;
        isShowingMainMenu = state == UIState.main;
        isShowingInGameMenu = state == UIState.inGame;
        isShowingOptionsMenu = state == UIState.options;
        // Both inventory states show the player panel, so the container state shows two panels
        // together; every other flag is true for exactly one state.
        isShowingPlayerInventory = (state == UIState.playerInventory || state == UIState.playerAndContainerInventory);
        isShowingPlayerAndContainerInventory = (state == UIState.playerAndContainerInventory);
        isShowingLoadSave = state == UIState.saveLoad;
        isShowingKeyMappings = state == UIState.keyMappings;
        isShowingLoading = state == UIState.loading;

        OnChangeUIState?.Invoke(state);

        SyncUIState();
    }

    private void SyncUIState()
    {
        // Update the UI components
        mainMenuUI.SetActive(isShowingMainMenu);
        inGameMenuUI.SetActive(isShowingInGameMenu);
        optionsMenuUI.SetActive(isShowingOptionsMenu);
        playerInventoryUI.SetActive(isShowingPlayerInventory);
        containerInventoryUI.SetActive(isShowingPlayerAndContainerInventory);
        saveLoadUI.SetActive(isShowingLoadSave);
        keyMappingsUI.SetActive(isShowingKeyMappings);
        loadingUI.SetActive(isShowingLoading);

        // Setup runs each time one of these menus becomes the current state, so lists and sliders
        // are refreshed on every entry.
        if (isShowingLoadSave)
        {
            SetupLoadSaveMenu();
        }
        if (isShowingMainMenu)
        {
            SetupMainMenu();
        }
        if (isShowingOptionsMenu)
        {
            SetupOptionsMenu();
        }
    }

    #region Per UI init setup functions

    private void OptionsRefreshValues()
    {
        // Worked values: rotation slider 2 gives keyboard 7, mouse 500 and vertical 1; zoom slider
        // 2 gives 50; game speed slider 2 gives 10.
        GameManager.Instance.playerMoveSpeed = optionsMoveSpeedSlider.value * optionsMoveSpeedMult;
        GameManager.Instance.playerKeyboardHorizontalRotationSpeed = optionsKeyBoardHorRotSpeedMult * optionsRotationSpeedSlider.value;
        GameManager.Instance.playerMouseHorizRotationSpeed = optionsMouseHorRotSpeedMult * optionsRotationSpeedSlider.value;
        GameManager.Instance.playerVerticalRotationSpeed = optionsVerRotSpeedMult * optionsRotationSpeedSlider.value;
        GameManager.Instance.playerZoomSpeed = optionsZoomSpeedMult * optionsZoomSpeedSlider.value;
        GameManager.Instance.playerGameSpeedMultiplier = optionsGameSpeedMult * optionsGameSpeedSlider.value;
    }

    /// <summary>
    /// Inverts OptionsRefreshValues; the rotation slider is placed from the keyboard speed alone,
    /// and the refresh that follows rewrites the mouse and vertical speeds from that slider. Any
    /// clamping the sliders do to out-of-range values is written back to GameManager too.
    /// </summary>
    private void SetupOptionsMenu()
    {
        optionsMoveSpeedSlider.value = GameManager.Instance.playerMoveSpeed / optionsMoveSpeedMult;
        optionsRotationSpeedSlider.value = GameManager.Instance.playerKeyboardHorizontalRotationSpeed / optionsKeyBoardHorRotSpeedMult;
        optionsZoomSpeedSlider.value = GameManager.Instance.playerZoomSpeed / optionsZoomSpeedMult;
        optionsGameSpeedSlider.value = GameManager.Instance.playerGameSpeedMultiplier / optionsGameSpeedMult;

        OptionsRefreshValues();
    }

    /// <summary>
    /// Reuses existing rows and only adds new ones: with 5 rows and 3 files, rows 3 and 4 are
    /// hidden and rows 0 to 2 are filled; with 2 rows and 4 files, two clones are made. Reused rows
    /// must each carry an ItemFileName.
    /// </summary>
    private void SetupLoadSaveMenu()
    {
        List<SaveSystem.SaveFile> saveFiles = SaveSystem.Instance.ReturnFileList();
        int currentNumOfContentObjects = scrollViewContentObject.transform.childCount;
        int numOfNecessaryObjects = saveFiles.Count;

        scrollViewItem.gameObject.SetActive(true);
        for (int i = numOfNecessaryObjects; i < currentNumOfContentObjects; i++)
        {
            scrollViewContentObject.transform.GetChild(i).gameObject.SetActive(false);
        }
        // Populate content objects
        for (int i = 0; i < numOfNecessaryObjects; i++)
        {
            ItemFileName currentObject;
            if (currentNumOfContentObjects > i)
            {
                currentObject = scrollViewContentObject.transform.GetChild(i).GetComponent<ItemFileName>();
            }
            else
            {
                currentObject = Instantiate(scrollViewItem, scrollViewContentObject.transform);
            }

            currentObject.SetValues(saveFiles[i].fileName, saveFiles[i].lastSave);
            currentObject.gameObject.SetActive(true);
        }
    }

    private void SetupMainMenu()
    {
        // The main scene is unloaded every time the main menu is opened, even when it was already
        // shown before.
        SceneLoader.Instance.UnloadMainScene();

        //Used to enable the continue button if the player has an associated savefile.
        if(GameManager.Instance.playerLastSave != null && GameManager.Instance.playerLastSave.Length > 3)
        {
            mainMenuContinue.SetActive(true);
        }
        else
        {
            mainMenuContinue.SetActive(false);
        }
    }
    #endregion

    #region Container and Player Inventory
    public void ShowPlayerInventory()
    {
        // Together with the push inside SetUIState this leaves two playerInventory entries, both
        // of which the duplicate-popping loop in ReturnFromCurrentUI removes on close.
        uiStateStack.Push(UIState.playerInventory);
        SetUIState(UIState.playerInventory);
    }

    public void ShowContainerInventory()
    {
        // Pushes a single entry, so closing it returns to whatever was open before, such as the
        // player inventory.
        SetUIState(UIState.playerAndContainerInventory);
    }

    public void ToggleInventory()
    {
        // Either inventory state closes by going back, which pops its entries from the history.
        if (currentUIState == UIState.playerAndContainerInventory || currentUIState == UIState.playerInventory)
        {
            ReturnFromCurrentUI();
        }
        else
        {
            ShowPlayerInventory();
        }
    }
    #endregion
}

public static class Utils
{

    // Creates 3d world texts with ease!
    public static TextMesh CreateWorldText(string _text, Transform _parent = null, string _name = null, Vector3 _localPosition = default(Vector3), Vector3? _rotation = null, int _fontSize = 25, Color? _color = null, TextAnchor _textAnchor = TextAnchor.UpperLeft, TextAlignment _textAlignment = TextAlignment.Left, int _sortingOrder = 500)
    {
        // Defaults: white text, the first seven characters as the object name, and a 90 degree X
        // rotation that lays the text flat in the XZ plane; a null _text throws at Substring.
        if (_color == null) _color = Color.white;
        string name = "Text: " + _text.Substring(0, Mathf.Min(_text.Length, 7)); // caps to first 7 letters to not be too long
        if(_name != null) name = _name;
        if (_rotation == null) _rotation = new Vector3(90, 0, 0);
        Transform _transform = new GameObject(name, typeof(TextMesh)).transform;
        var _textMesh = _transform.GetComponent<TextMesh>();
        // Could do this with prefab instead of modifying a transform and adding the textmesh, but this is more flexible
        // Change parent
        _transform.SetParent(_parent, false);
        _transform.localPosition = _localPosition;
        _transform.rotation = Quaternion.Euler(_rotation.Value);
        _textMesh.anchor = _textAnchor;
        _textMesh.alignment = _textAlignment;
        _textMesh.text = _text;
        _textMesh.fontSize = _fontSize;
        _textMesh.color = _color.Value;
        _textMesh.fontStyle = FontStyle.Bold;
        _textMesh.GetComponent<MeshRenderer>().sortingOrder = _sortingOrder; // make sure text is drawn on top of other objects
        return _textMesh;
    }

    /// <summary>
    /// Rows every step cells along Z label X values and columns every step cells along X label Z
    /// values; e.g. Z from 0 to 9 with step 3 gives rows at Z 0, 3, 6 and 9. Inside each row a
    /// number appears every third cell no matter what step is, with "x" or "z" in the cells
    /// between.
    /// </summary>
    public static GameObject DrawGridNumbers(int minGridX, int maxGridX, int minGridZ, int maxGridZ, float worldCellSize, int step = 3)
    {
        GameObject horizLines = new GameObject("Horizontal");

        Vector3 position = Vector3.zero;
        for (int i = minGridZ; i <= maxGridZ; i+= step)
        {
            // Only Z changes per row, so every row starts at world X 0 and its labels are offset
            // by their own cell index.
            position.z = i *worldCellSize;

            var line = CreateGridNumbersLine(minGridX, maxGridX, 3, worldCellSize, false, position, Color.black, "x");
            line.gameObject.name = $"{i}";
            line.transform.SetParent(horizLines.transform);
        }

        GameObject vertLines = new GameObject("Vertical");
        position = Vector3.zero;
        for (int i = minGridX; i <= maxGridX; i+= step)
        {
            position.x = i*worldCellSize;

            var line = CreateGridNumbersLine(minGridZ, maxGridZ, 3, worldCellSize, true, position, Color.blue, "z");
            line.gameObject.name = $"Vertical-{i}";
            line.transform.SetParent(vertLines.transform);
        }

        GameObject gridObj = new GameObject("GridNumbers");
        // Both groups are nested under one root, so the whole overlay can be removed through the
        // returned object.
        horizLines.transform.SetParent(gridObj.transform);
        vertLines.transform.SetParent(gridObj.transform);

        return gridObj;
    }

    public static GameObject CreateGridNumbersLine(int _startNum, int _endNum, int _step, float _worldGridCellSize, bool _verticalDir = false, Vector3 _center = default(Vector3), Color? _color = null, string _fillInBetween = null, int _fontSize = 20, int _sortingOrder = 500)
    {
        if (_color == null) _color = Color.blue;

        // The identifier divides the centre back into cell units, so a row at z 6 with cell size 2
        // is named horizontal(3).
        string serialIdentifier = _verticalDir ? $"vertical({_center.x/_worldGridCellSize})" : $"horizontal({_center.z/_worldGridCellSize})";
        string name = "GridNumbs-" + serialIdentifier + $": {_startNum} to {_endNum}";
        TextAnchor anchor = _verticalDir ? TextAnchor.LowerLeft : TextAnchor.LowerCenter;
        TextAlignment alignment = _verticalDir ? TextAlignment.Left : TextAlignment.Center;

        GameObject gridLine = new GameObject(name);
        gridLine.transform.position = _center;
        var _parent = gridLine.transform;
        int counter = 0;
        for (int i = _startNum; i <= _endNum; i++)
        {

            // counter runs 0 to _step-1, so with _startNum 0, _endNum 7 and _step 3 numbers go at
            // 0, 3 and 6 and fill text at the other cells; _step must be at least 1 or the modulo
            // throws.
            if (counter == 0)
            {
                // Moves number to the center of the corresponding worldGridCell
                float x = (i + 0.5f) * _worldGridCellSize;
                var textPos = new Vector3(_verticalDir ? 0 : x, 0, _verticalDir ? x : 0);
                // CreateWorldText already parents the text; this SetParent keeps the world
                // position, so nothing moves.
                CreateWorldText(i.ToString(), _parent, $"{(_verticalDir ? "y" : "x")}:{i}", textPos, new Vector3(90, 0, 0), _fontSize, _color.Value, anchor, alignment, _sortingOrder).transform.SetParent(_parent);
            }
            else if(_fillInBetween != null)
            {
                // The fill in is also at the center of the worldGridCell
                float x = (i + 0.5f) * _worldGridCellSize;
                var textPos = new Vector3(_verticalDir ? 0 : x, 0, _verticalDir ? x : 0);
                // The fill text is two points smaller than the numbers.
                CreateWorldText(_fillInBetween, _parent, $"{(_verticalDir ? "y" : "x")}:{i}", textPos, new Vector3(90, 0, 0), _fontSize - 2, _color.Value, anchor, alignment, _sortingOrder).transform.SetParent(_parent);
            }
            counter = (counter + 1) % _step;
        }
        return gridLine;
    }


    #region Utility functions

    /// <summary>
    /// Only direct children are checked, in child order, and the prefix match ignores case.
    /// </summary>
    public static GameObject[] GetGameObjectChildren(GameObject gameObj, string nameStartsWith)
    {
        var childrenCount = gameObj.transform.childCount;
        nameStartsWith = nameStartsWith.ToLower();
        List<GameObject> results = new List<GameObject>();
        for (int i = 0; i < childrenCount; i++)
        {
            if (gameObj.transform.GetChild(i).name.ToLower().StartsWith(nameStartsWith.ToLower()))
            {
                results.Add(gameObj.transform.GetChild(i).gameObject);
            }
        }
        return results.ToArray();
    }

    /// <summary>
    /// An object's own renderer wins outright; otherwise the result starts as a zero-size box at
    /// the object's position, so that point is always inside, and grows to take in child renderers.
    /// Children without renderers are searched recursively, and children tagged VisualAid are
    /// skipped at every level.
    /// </summary>
    public static Bounds getBounds(GameObject gameObj)
    {
        Renderer component = gameObj.GetComponent<Renderer>();
        if (component != null)
            return component.bounds;

        Bounds bounds = new Bounds(gameObj.transform.position, Vector3.zero);

        foreach (Transform child in gameObj.transform)
        {
            if (child.gameObject.CompareTag("VisualAid"))
                continue;
            var childRenderer = child.GetComponent<Renderer>();
            if (childRenderer)
            {
                bounds.Encapsulate(childRenderer.bounds);
            }
            else
            {
                bounds.Encapsulate(getBounds(child.gameObject));
            }
        }


        return bounds;
    }

    public static void DebugDrawBounds(Bounds bounds, Color? color = null, float showDebugLineTime = 60f)
    {

        Color drawColor;
        if (color == null)
        {
            drawColor = Color.white;
        }
        else
        {
            drawColor = color.Value;
        }

        // Each call draws three edges from one of four corners that share no edges, so together
        // the four calls draw all 12 edges of the box.
        var pivot = bounds.min;
        var x = bounds.size.x;
        var y = bounds.size.y;
        var z = bounds.size.z;
        DebugDrawTri(pivot, x, y, z, drawColor, showDebugLineTime);
        DebugDrawTri(pivot + new Vector3(0, y, z), x, -y, -z, drawColor, showDebugLineTime);
        DebugDrawTri(pivot + new Vector3(x, 0, z), -x, y, -z, drawColor, showDebugLineTime);
        DebugDrawTri(pivot + new Vector3(x, y, 0), -x, -y, z, drawColor, showDebugLineTime);

    }

    public static void DebugDrawPoint(Vector3 position, float boxSize, Color? color = null, float showDebugLineTime = 60f)
    {
        // Draws a cube of side boxSize centred on position.
        DebugDrawBounds(new Bounds(position, new Vector3(boxSize, boxSize, boxSize)), color, showDebugLineTime);
    }

    /// <summary>
    /// Works on the horizontal plane: direction loses its Y part and the point is moved to the box
    /// centre's height before the closest point is found.
    /// </summary>
    public static float BoundToPointDistance(Bounds a, Vector3 point, Vector3 direction)
    {
        direction.y = 0;
        point.y = a.center.y;

        Vector3 closestPointToPos = a.ClosestPoint(point);

        // If position is in the bounds
        if (closestPointToPos == point)
        {
            Vector3 dirFromCenterToPoint = point - a.center;
            // A point exactly at the centre falls back to the movement direction as its outward
            // direction.
            Vector3 dirFromCenterToPointNorm = dirFromCenterToPoint == Vector3.zero ? direction.normalized : dirFromCenterToPoint.normalized;
            float distanceFromCenterToPoint = dirFromCenterToPoint.magnitude;
            float distanceFromPosNormOrthToPointNormX = a.size.sqrMagnitude;

            // Pushing out by size.sqrMagnitude leaves the box when the size length is at least
            // 0.5, and ClosestPoint clamps back to the surface, giving the centre-to-surface
            // distance in that direction.
            Vector3 closestPointToSomeFictionalPosX = a.ClosestPoint(a.center + dirFromCenterToPointNorm*distanceFromPosNormOrthToPointNormX);

            // Box of size 2 at the origin, point (0.5,0,0), direction +X: 0.5 times 1, plus 1 to
            // the surface, minus 2 gives -0.5.
            return distanceFromCenterToPoint * Vector3.Dot(direction.normalized, dirFromCenterToPointNorm) + Vector3.Distance(a.center, closestPointToSomeFictionalPosX) - a.size.x;
        }

        // Outside, the gap is scaled by the cosine between direction and the box-to-point vector:
        // point (3,0,0) beside that box gives 2 for direction +X and -2 for -X.
        float distance = Vector3.Distance(point, closestPointToPos) * Vector3.Dot(direction.normalized, (point - closestPointToPos).normalized);
        if (distance < 0)
        {
            // For negative results the box extent along the unnormalised direction is also taken
            // off, so -2 becomes -2 - 2 = -4 in that example.
            distance -= Mathf.Abs(Vector3.Dot(a.size, direction));
        }
        return distance;
    }

    public static void DebugDrawTri(Vector3 pivot, float x, float y, float z, Color lineColor, float showDebugLineTime = 60f)
    {
        // Negative lengths draw the edge toward the negative axis, which DebugDrawBounds uses from
        // the far corners.
        Vector3 xVec = new Vector3(x, 0, 0);
        Vector3 yVec = new Vector3(0, y, 0);
        Vector3 zVec = new Vector3(0, 0, z);

        Debug.DrawLine(pivot, pivot + xVec, lineColor, showDebugLineTime);
        Debug.DrawLine(pivot, pivot + yVec, lineColor, showDebugLineTime);
        Debug.DrawLine(pivot, pivot + zVec, lineColor, showDebugLineTime);
    }

    public static string EncryptDecrypt(string dataToEncrypt, string encryptionCodeWord)
    {
        // A null or empty key returns the input unchanged; a null dataToEncrypt with a real key
        // throws.
        if(encryptionCodeWord == null || (encryptionCodeWord.Length == 0))
        {
            return dataToEncrypt;
        }

        string encryptedData = "";
        int encryptionCodeWordCounter = 0;

        for(int i = 0; i < dataToEncrypt.Length; i++)
        {
            // Each character is XORed with the key character in turn, so a 5-character input with
            // a 2-character key uses key positions 0, 1, 0, 1, 0, and running the result through
            // again with the same key restores the input.
            encryptedData += (((char)(dataToEncrypt[i] ^ encryptionCodeWord[encryptionCodeWordCounter])));

            encryptionCodeWordCounter++;
            if(encryptionCodeWordCounter == encryptionCodeWord.Length)
            {
                encryptionCodeWordCounter = 0;
            }
        }

        return encryptedData;
    }

    public static Vector3Int WorldToGridCell(Vector3 worldPosition, float cellSize)
    {
        // Rounds to the nearest cell; Mathf.RoundToInt sends halves to the even number, so with
        // cell size 2, world (3, 0, 5.2) becomes (1.5, 0, 2.6) and then cell (2, 0, 3).
        Vector3 localPosition = worldPosition/cellSize;

        return new Vector3Int(Mathf.RoundToInt(localPosition.x), Mathf.RoundToInt(localPosition.y), Mathf.RoundToInt(localPosition.z));
    }

    public static Vector3 GridCellToWorld(Vector3Int gridCell, float cellSize)
    {
        // Returns the cell index times cellSize, so a round trip snaps a world position to the
        // nearest multiple of the cell size.
        return (Vector3)gridCell * cellSize;
    }

    public static void WriteListToCSV<T>(List<T> list, string fileName)
    {
        // The StreamWriter replaces any existing file of that name under the persistent data
        // folder.
        System.IO.StreamWriter file = new System.IO.StreamWriter(Application.persistentDataPath + "/" + fileName + ".csv");
        // Columns come from typeof(T)'s public properties, in the order reflection returns them,
        // and the header uses the same order as the rows.
        System.Reflection.PropertyInfo[] properties = typeof(T).GetProperties();
        List<string> propertyName = new List<string>();

        foreach (var prop in properties)
        {
            propertyName.Add(prop.Name);
        }
        string fileHeader = string.Join(",", propertyName.ToArray());
        try
        {


            file.WriteLine(fileHeader);
            for (int j = 0; j < list.Count; j++)
            {
                List<string> result = new List<string>();

                for (int i = 0; i < properties.Length; i++)
                {
                    object value = properties[i].GetValue(list[j], null);
                    if (value != null)
                    {
                        result.Add(properties[i].PropertyType == typeof(string) ? value as string : value.ToString());
                    }
                    else
                    {
                        // Null property values are written as "-" so every row keeps one cell per
                        // header column.
                        result.Add("-");
                    }
                }

                string data = string.Join(",", result.ToArray());
                file.WriteLine(data);
            }
        }
        catch (Exception exception)
        {
            // On failure the partial file is flushed and closed before the exception is logged and
            // rethrown.
            file.Flush();
            file.Close();
            Debug.LogException(exception);
            throw;
        }
        file.Flush();
        file.Close();
    }
    #endregion
}
