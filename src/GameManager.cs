using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    [Header("Fist Scene Behaviour")]
    [SerializeField] public bool loadFirstSceneOnStart = true;
    [SerializeField] public string firstSceneToLoad = "2-MainScene";

    [Header("Player Preferences")]
    [SerializeField] private string playerName = "Player";
    [SerializeField] public float playerMoveSpeed = 0.3f;
    [SerializeField] public float playerKeyboardHorizontalRotationSpeed = 0.75f;
    [SerializeField] public float playerMouseHorizRotationSpeed = 50f;
    [SerializeField] public float playerVerticalRotationSpeed = 0.1f;
    [SerializeField] public float playerZoomSpeed = 5f;
    [SerializeField] public float playerGameSpeedMultiplier = 1f;
    [HideInInspector] public string playerLastSave = "";
    [SerializeField] public int playerSaveEveryMinutes;

    [HideInInspector] public bool startNewGame = false;

    [Header("Managers References")]
    [SerializeField] public BuildSystemBase buildSystemBase;
    [SerializeField] public SaveSystem saveSystem;
    [SerializeField] public ObjectPool objectsPool;
    [SerializeField] public PlayerMovement playerMovement;

    private void Awake()
    {
        //check if Instance of this already exist and if it has a reference that's different
        if (Instance != null && Instance != this)
        {
            // Only this component is destroyed, not its GameObject, so a duplicate's other
            // components stay alive.
            Destroy(this);
            return;
        }

        //set instance
        Instance = this;
        //action set for when the level was loaded (to connect managers)
        SceneManager.sceneLoaded += LevelLoaded;
        //keep this alive
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= LevelLoaded;
    }

    void Start()
    {
        // Prefs load before the speed check so a saved zero or negative multiplier is reset to 1.
        SaveSystem.Instance.LoadPlayerPrefs();

        //in case the game start with a test
        if (playerGameSpeedMultiplier <= 0f)
        {
            playerGameSpeedMultiplier = 1f;
        }
        //set managers if not set already
        if (buildSystemBase == null)
        {
            // Fallback lookups cover starting from a scene where references were not assigned in
            // the inspector.
            buildSystemBase = FindAnyObjectByType<BuildSystemBase>();
        }
        if (objectsPool == null)
        {
            objectsPool = FindFirstObjectByType<ObjectPool>();
        }
        if (saveSystem == null)
        {
            saveSystem = FindFirstObjectByType<SaveSystem>();
        }
        if (playerMovement == null)
        {
            playerMovement = FindAnyObjectByType<PlayerMovement>();
        }

        //send to main menu
        UIManager.Instance.ClearUI();
        if (loadFirstSceneOnStart)
        {
            SceneLoader.Instance.LoadScene(firstSceneToLoad);
        } else
        {
            UIManager.Instance.ShowMainMenu();
        }
    }

    //LEVEL-LOAD: to connect managers that dont connect automatically with each other on load (resources etc)
    //set components not set already - in case the user starts from a different scene
    public void LevelLoaded(Scene scene, LoadSceneMode mode)
    {
        // References into a destroyed scene compare equal to null in Unity, so they are looked up
        // again after each load.
        if (buildSystemBase == null)
        {
            buildSystemBase = FindAnyObjectByType<BuildSystemBase>();
        }
        if (objectsPool == null)
        {
            objectsPool = FindFirstObjectByType<ObjectPool>();
        }
        if (playerMovement == null)
        {
            playerMovement = FindAnyObjectByType<PlayerMovement>();
        }
        // Pooled items die with the scene they were made in, so the pool starts again on each load.
        objectsPool.ClearPool();
        objectsPool.CreatePool();
    }

    //update the global speed variable (to slow down, accelerate all the factory)
    public void SetGlobalSpeedMultiplier(float _speedMultiplier)
    {
        playerGameSpeedMultiplier = _speedMultiplier;
    }

    //SAVE & LOAD USER PREFS --------------
    public void SaveUserPrefs(ref PlayerPrefsSaveData data)
    {
        data.playerName = playerName;
        data.playerMoveSpeed = playerMoveSpeed;
        data.playerKeyboardHorizontalRotationSpeed = playerKeyboardHorizontalRotationSpeed;
        data.playerMouseHorizRotationSpeed = playerMouseHorizRotationSpeed;
        data.playerVerticalRotationSpeed = playerVerticalRotationSpeed;
        data.playerZoomSpeed = playerZoomSpeed;
        data.playerGameSpeedMultiplier = playerGameSpeedMultiplier;
        data.playerlastSave = playerLastSave;
        data.playerSaveEveryMinutes = playerSaveEveryMinutes;
    }

    public void LoadUserPrefs(PlayerPrefsSaveData data)
    {
        playerName = data.playerName;
        playerMoveSpeed = data.playerMoveSpeed;
        playerKeyboardHorizontalRotationSpeed = data.playerKeyboardHorizontalRotationSpeed;
        playerMouseHorizRotationSpeed = data.playerMouseHorizRotationSpeed;
        playerVerticalRotationSpeed = data.playerVerticalRotationSpeed;
        playerZoomSpeed = data.playerZoomSpeed;
        playerGameSpeedMultiplier = data.playerGameSpeedMultiplier;
        playerLastSave = data.playerlastSave;
        playerSaveEveryMinutes = data.playerSaveEveryMinutes;
    }
}
