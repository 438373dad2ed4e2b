/*
 * Routes Input System messages from the PlayerInput component to the camera rig (CameraManager),
 * the build system and the UI manager, and tracks which grid cell the mouse is over. Start
 * resolves the camera, build system, grid and floor layer mask, subscribes to UI state changes,
 * locks the cursor and freezes rigidbody rotation, and it must run before any handler that uses
 * buildSystem or grid. UIStateChanged keeps isShowingUI, which most gameplay handlers check so
 * that they ignore input while a UI is open; exit, help, save/load, quit, game info, debug and
 * slot selection run either way. Mouse movement raycasts against the floor layer and reports cell
 * changes to the build system and the info panel. Save and Load carry the camera rig's positions
 * and rotations through PlayerSaveData.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// Required components
[RequireComponent(typeof(PlayerInput))]

public class PlayerMovement : MonoBehaviour
{
    #region Variables
    [Header("Input Controls")]
    [SerializeField] private Camera playerCamera; // playerCamera

    [Header("Other Components")]
    [SerializeField] private BuildSystemBase buildSystem;
    /// <summary>
    /// Start replaces this with UIManager.Instance, so a value set in the Inspector is overwritten.
    /// </summary>
    [SerializeField] private UIManager uiManager;

    [Header("Movement")]
    [SerializeField] private float sprintMultiplier = 3.0f;

    // Monitoring Dubugging
    [Header("Monitoring/Debugging")]
    [SerializeField] private bool isSprinting = false;
    [SerializeField] private bool isMoveLookingFrozen = false;


    /// <summary>
    /// Taken from the build system in Start and used to turn raycast hit points into cells and
    /// back.
    /// </summary>
    private Grid grid;
    /// <summary>
    /// Start overwrites this with the build system's floor mask, so only floor colliders are hit by
    /// the mouse raycast.
    /// </summary>
    public LayerMask buildingGridLayerMask;

    Rigidbody rb;

    private bool mouseOnGridLayer = false;
    /// <summary>
    /// World position returned by CellToWorld for the hovered cell. It keeps the last cell hit
    /// after the cursor leaves the grid, and OnMouseActionButton passes it to start a selection.
    /// </summary>
    public Vector3 mouseWorldGridPosition;
    /// <summary>
    /// Nullable so that null means no cell is hovered; comparing a cell with null counts as a
    /// change.
    /// </summary>
    private Vector3Int? mouseGridPosition;

    /// <summary>
    /// OnMouseMove forwards mouse motion to the camera only while at least one of these three flags
    /// is true.
    /// </summary>
    public bool isHoldingMouseMoveBtn = false;
    public bool isHoldingMouseLookBtn = false;
    public bool isHoldingMouseActionBtn = false;

    private bool isShowingUI = false;
    private bool isShowingKeyMappings = false;

    private GameObject numbersGrid;
    private bool isShowingNumbersGrid = false;

    #endregion

    #region Functions
    public void Start()
    {
        uiManager = UIManager.Instance;
        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }

        if (buildSystem == null)
        {
            buildSystem = FindFirstObjectByType<BuildSystemBase>();
        }

        grid = buildSystem.grid;

        uiManager.OnChangeUIState += UIStateChanged;

        buildingGridLayerMask = buildSystem.floorLayerMask;

        Cursor.lockState = CursorLockMode.Locked;

        // The attribute requires only PlayerInput, so a Rigidbody has to be on this object already
        // for this lookup to return one.
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
    }

    /// <summary>
    /// The camera is moved by CameraManager, and the player object follows it here on each physics
    /// step.
    /// </summary>
    public void FixedUpdate()
    {
        // move the Player game object (the one with this script attached to it) to the camera position
        transform.position = playerCamera.transform.position;
    }

    public void UIStateChanged(UIManager.UIState state)
    {
        if (state == UIManager.UIState.none)
        {
            isShowingUI = false;
            isShowingKeyMappings = false;
        }
        else
        {
            isShowingUI = true;
            // Any UI state other than none blocks gameplay input, and only the key mappings state
            // also sets isShowingKeyMappings.
            isShowingKeyMappings = state == UIManager.UIState.keyMappings;
        }
    }

    /// <summary>
    /// Reads the cursor through the legacy Input API, casts a ray of at most 1000 units against the
    /// floor mask, and reports only cell changes onward.
    /// </summary>
    public void SetMouseGridPosition()
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.z = playerCamera.nearClipPlane;
        Ray ray = playerCamera.ScreenPointToRay(mousePosition);

        if (Physics.Raycast(ray, out var hitInfo, 1000.0f, buildingGridLayerMask))
        {
            // This runs on every hit, so the build system gets OnMouseEnteredGrid on each mouse
            // move over the grid, not only on entering it.
            SetMouseOnGridLayer(true);

            Vector3Int gridPosition = grid.WorldToCell(hitInfo.point);
            mouseWorldGridPosition = grid.CellToWorld(gridPosition);


            // Moving inside one cell costs only the raycast; the build system and the info text
            // are updated only when the cell changes.
            if (gridPosition != mouseGridPosition)
            {
                buildSystem.OnChangeMouseGridPosition(mouseWorldGridPosition);
                mouseGridPosition = gridPosition;

                // Shows the cell in cell units: with a cell size of 2 and a cell corner at x = 6,
                // z = -2, the text reads "3, -1".
                uiManager.UpdateInfoMousePosition(
                    $"{Mathf.RoundToInt(mouseWorldGridPosition.x / grid.cellSize.x)}, {Mathf.RoundToInt(mouseWorldGridPosition.z / grid.cellSize.z)}");
            }
        }
        else
        {
            SetMouseOnGridLayer(false);
            // Off the grid no cell is hovered, so the next cell hit counts as a change.
            mouseGridPosition = null;
            uiManager.UpdateInfoMousePosition("-");
        }
    }

    /// <summary>
    /// Does no edge detection, so enter or leave is sent on every call even if the state is
    /// unchanged.
    /// </summary>
    public void SetMouseOnGridLayer(bool value)
    {
        mouseOnGridLayer = value;

        if (mouseOnGridLayer)
        {
            buildSystem.OnMouseEnteredGrid();
        }
        else
        {
            buildSystem.OnMouseLeaveGrid();
        }
    }

    public void OnActivateDebug(InputValue value)
    {
        if (value.isPressed)
        {
            buildSystem.ToggleDebug();
        }
    }

    public void OnMoveKeyboard(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        // Sprinting scales the vector, so with the default multiplier an input of (0, 1) reaches
        // the camera as (0, 3).
        Vector2 moveVector = value.Get<Vector2>() * (isSprinting ? sprintMultiplier : 1);
        CameraManager.Instance.OnMove(moveVector);
    }
    
    public void OnRotateHorizontalKeyboard(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        float rotationDir = value.Get<float>();
        CameraManager.Instance.OnRotate(rotationDir);
    }

    public void OnRotateVerticalKeyboard(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        float rotationDir = value.Get<float>();
        CameraManager.Instance.OnTiltCamera(rotationDir);
    }

    public void OnShowGameInfo(InputValue value)
    {
        uiManager.ToggleGameInfo();
    }

    public void OnZoom(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        // The scroll value is negated, so scrolling up reaches CameraManager.OnZoom as a negative
        // value.
        float scrollValue = -value.Get<float>();
        CameraManager.Instance.OnZoom(scrollValue);
    }

    public void OnSprint(InputValue value)
    {
    }

    public void OnShowGrid(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        if (isShowingNumbersGrid)
        {
            numbersGrid.SetActive(false);
            isShowingNumbersGrid = false;
        }
        else
        {
            // The number grid is built once from the build system's bounds and cell size, and
            // later toggles only show or hide that same object.
            if (numbersGrid == null)
            {
                numbersGrid = Utils.DrawGridNumbers(buildSystem.minGridBound.x, buildSystem.maxGridBound.x, buildSystem.minGridBound.z, buildSystem.maxGridBound.z,
                    buildSystem.worldCellSize, 3);
            }   
            numbersGrid.SetActive(true);
            isShowingNumbersGrid = true;
        }
    }

    public void OnHoldLooking(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        if (isMoveLookingFrozen)
        {
            isMoveLookingFrozen = false;
        }
        else
        {
            isMoveLookingFrozen = true;
        }
    }

    public void OnResetPlayerPosition(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        CameraManager.Instance.OnResetOriginalPosition();
    }

    public void OnConstructModeToggle()
    {
        if (isShowingUI)
        {
            return;
        }

        buildSystem.OnConstructModeToggle();
    }

    public void OnExit()
    {
        UIManager.Instance.ReturnFromCurrentUI();
    }

    public void OnMouseMoveButton(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        // The flag is set before forwarding so that OnMouseMove sees the new state.
        isHoldingMouseMoveBtn = value.isPressed;
        CameraManager.Instance.OnMoveMouseButton(value.isPressed);
    }

    public  void OnMouseActionButton(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }
      
        // Set even when the build system is inactive, so holding this button still lets mouse
        // motion reach the camera.
        isHoldingMouseActionBtn = value.isPressed;

        if (buildSystem.active)
        {
            if (isHoldingMouseActionBtn)
            {
                // Starts the selection at the last hovered cell, which is the stale one if the
                // cursor is off the grid.
                buildSystem.OnStartHoldingSelection(mouseWorldGridPosition);
            }
            else
            {
                buildSystem.OnStopHoldingSelection();
            }

            return;
        }
    }

    public void OnMouseLookButton(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        CameraManager.Instance.OnLookMouseButton(value.isPressed);
        isHoldingMouseLookBtn = value.isPressed;
    }

    /// <summary>
    /// The hovered cell is refreshed on every move, even when no button is held, and only then is
    /// the motion forwarded.
    /// </summary>
    public void OnMouseMove(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        SetMouseGridPosition();

        if (!(isHoldingMouseLookBtn || isHoldingMouseMoveBtn || isHoldingMouseActionBtn))
        {
            return;
        }


        Vector2 lookAndMove = value.Get<Vector2>();
        CameraManager.Instance.OnMouseMove(lookAndMove);
    }

    public void OnRotateObj()
    {
        if (isShowingUI)
        {
            return;
        }

        if (buildSystem.active)
        {
            // Left Shift is read through the legacy Input API and reverses the placement rotation
            // from +1 to -1.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                buildSystem.OnRotatePlacement(-1);
            }
            else
            {
                buildSystem.OnRotatePlacement(1);
            }
        }
    }

    public void OnDestructionModeToggle()
    {
        if (isShowingUI)
        {
            return;
        }

        buildSystem.OnDestructionModeToggle();
    }

    public void OnModifierOverlap(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        // Shift acts as a modifier for both the build system's conveyor overlap and the camera.
        buildSystem.OnOverlapConveyors(value.isPressed);
        CameraManager.Instance.OnModifierShift(value.isPressed);
    }

    public void OnModifierVerticalRotate(InputValue value)
    {
        if (isShowingUI)
        {
            return;
        }

        CameraManager.Instance.OnModifierControl(value.isPressed);
    }

    public void OnSaveLoadUI()
    {
        UIManager.Instance.ShowLoadSaveMenu();
    }

    public void OnHelp()
    {
        UIManager.Instance.ShowKeyMappings();
    }

    public void OnQuitGame()
    {
        UIManager.Instance.ShowMainMenu();
    }

    public void OnSelectSlot0()
    {
        buildSystem.OnSelectItem(0);
    }

    public void OnSelectSlot1()
    {
        buildSystem.OnSelectItem(1);

    }

    public void OnSelectSlot2()
    {
        buildSystem.OnSelectItem(2);

    }

    public void OnSelectSlot3()
    {
        buildSystem.OnSelectItem(3);

    }

    public void OnSelectSlot4()
    {
        buildSystem.OnSelectItem(4);

    }

    public void OnSelectSlot5()
    {
        buildSystem.OnSelectItem(5);

    }

    public void OnSelectSlot6()
    {
        buildSystem.OnSelectItem(6);

    }

    public void OnSelectSlot7()
    {
        buildSystem.OnSelectItem(7);

    }

    public void OnSelectSlot8()
    {
        buildSystem.OnSelectItem(8);

    }

    public void OnSelectSlot9()
    {
        buildSystem.OnSelectItem(9);
    }

    /// <summary>
    /// Replaces the whole struct passed by reference with a fresh snapshot.
    /// </summary>
    public void Save(ref PlayerSaveData data)
    {
        data = GetPlayerSceneData();
    }



    public PlayerSaveData GetPlayerSceneData()
    {
        PlayerSaveData data = new PlayerSaveData();
        // The rig and the camera are stored separately, so a load restores both the pivot and the
        // camera's own offset and angle.
        CameraManager.Instance.GetPositionRotation(out var rigPos, out var rigRot, out var camPos, out var camRot);
        data.RigPosition = rigPos;
        data.RigRotation = rigRot;
        data.CamPosition = camPos;
        data.CamRotation = camRot;
        return data;
    }

    public void Load(PlayerSaveData data)
    {
        CameraManager.Instance.SetPositionRotation(data.RigPosition, data.RigRotation, data.CamPosition, data.CamRotation);
    }
    #endregion
}
