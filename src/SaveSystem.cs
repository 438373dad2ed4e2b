using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SaveSystem : MonoBehaviour
{
    #region Variables
    private static GameSessionSaveData _saveGameSessionData;
    private static PlayerPrefsSaveData _playerSettingsSaveData;
    [SerializeField] public string playerPrefsSaveFile = "PlayerPrefs.prefs";

    private static string currentGameSessionSaveFile = null;

    private bool isPlayerMovementLoaded;
    private bool isSessionDataSaved;
    private bool isBuildingSystemLoaded;

    public class SaveFile
    {
        public string fileName { get; }

        public string lastSave { get; }

        public SaveFile(string _fileName, string _lastSave)
        {
            fileName = _fileName;
            lastSave = _lastSave;
        }
    }

    /// <summary>
    /// Resets the static save state when the game starts, before any scene loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        // Loaded on boot.
        _saveGameSessionData = new GameSessionSaveData();
        _playerSettingsSaveData = new PlayerPrefsSaveData();
        currentGameSessionSaveFile = null;
    }
    #endregion
    #region Functions

    public static SaveSystem Instance { get; private set; }

    private void Awake()
    {
        // A duplicate destroys only this component, not its GameObject, and leaves the preferences
        // to the first instance.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        LoadPlayerPrefs();
    }

    /// <summary>
    /// Appends the extension only if missing, so "a.fact" and "a" map to the same path under
    /// persistentDataPath.
    /// </summary>
    public string SaveFileName(string _fileName, string extension = ".fact")
    {
        // If string doesn't end with the extension, add it!
        if (!_fileName.EndsWith(extension))
        {
            _fileName += extension;
        }

        // Make it for this platform!
        return $"{Application.persistentDataPath}/{_fileName}";
    }

    public bool SaveGameSession(string _fileName = null, bool _force = false)
    {
        // Names shorter than two characters fall back to the current session name, or a new
        // date-time name if none has been set yet.
        if (_fileName == null || _fileName.Length < 2)
        {
            if (currentGameSessionSaveFile == null)
            {
                // A fixed date and time pattern with no slashes or colons, which are not valid in
                // file names.
                currentGameSessionSaveFile = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            }

            _fileName = currentGameSessionSaveFile;
        }
        else
        {
            // remove extension here (".fact") if added
            if (_fileName.EndsWith(".fact"))
            {
                // Drops the five characters of ".fact" so the name compares equal to
                // currentGameSessionSaveFile.
                _fileName = _fileName.Substring(0, _fileName.Length - 5);
            }

            // if its the save file loaded, just save
            // else new file, make sure it doesn't exist
            // if exists, cancel
            if (_fileName != currentGameSessionSaveFile)
            {
                // Saving under a new name that already exists fails unless forced; re-saving the
                // current session always overwrites.
                if (File.Exists(SaveFileName(_fileName)) && !_force)
                {
                    return false;
                }
                currentGameSessionSaveFile = _fileName;
            }
        }

        // The player part runs in a coroutine; if the player is missing it finishes after the file
        // below is written and is absent from it.
        HandleSessionSaveData();

        // Just write it out here.
        File.WriteAllText(SaveFileName(currentGameSessionSaveFile), JsonUtility.ToJson(_saveGameSessionData, true));
        return true;
    }

    public bool SavePlayerPrefs()
    {
        HandlePlayerPrefsSave();

        // Just write it out here.
        File.WriteAllText(SaveFileName(playerPrefsSaveFile, ".prefs"), JsonUtility.ToJson(_playerSettingsSaveData, true));
        return true;
    }

    private void HandleSessionSaveData()
    {
        // Probably should only save within this script, not have the lower level scripts do it for me. (I don't think its that bad).
        StartCoroutine(SavePlayerSceneData());

        // Handle "Placeable" Grid.
        GameManager.Instance.buildSystemBase.Save(ref _saveGameSessionData.SceneSaveData);
    }

    private IEnumerator SavePlayerSceneData()
    {
        while (!isPlayerMovementLoaded)
        {
            if (GameManager.Instance.playerMovement == null)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                isPlayerMovementLoaded = true;
            }
        }

        // Reset so the next wait checks for the player again, which a scene load may replace.
        isPlayerMovementLoaded = false;

        GameManager.Instance.playerMovement.Save(ref _saveGameSessionData.SceneSaveData.PlayerSceneData);
        yield return null;
    }

    private void HandlePlayerPrefsSave()
    {
        GameManager.Instance.SaveUserPrefs(ref _playerSettingsSaveData);
    }

    // Definition: Load game session data into the scene at the location of the passed filename.
    public bool LoadGameSession(string _fileName)
    {
        // Remove Extension, if added.
        if (_fileName.EndsWith(".fact"))
        {
            _fileName = _fileName.Substring(0, _fileName.Length - 5);
        }

        string filePathName = SaveFileName(_fileName);

        // If the filename location doesn't have a file, return false.
        if (!File.Exists(filePathName))
        {
            return false;
        }

        currentGameSessionSaveFile = _fileName;

        // The file is parsed before the scene loads, and the coroutines below apply it once the
        // player and build system exist.
        _saveGameSessionData = JsonUtility.FromJson<GameSessionSaveData>(File.ReadAllText(filePathName));

        // LoadMainScene does nothing if the main scene is already loaded, so loading into a
        // running session applies the data to the existing scene.
        SceneLoader.Instance.LoadMainScene();
        // If it does, handle the different types of saved data.
        HandleSessionLoadData();

        return true;
    }

    public bool LoadPlayerPrefs()
    {
        if (!File.Exists(SaveFileName(playerPrefsSaveFile, ".prefs")))
        {
            return false;
        }

        _playerSettingsSaveData = JsonUtility.FromJson<PlayerPrefsSaveData>(File.ReadAllText(SaveFileName(playerPrefsSaveFile, ".prefs")));
        HandlePlayerPrefsLoadData();

        return true;
    }

    private void HandleSessionLoadData()
    {
        // Probably should only load within this script, not have the lower level scripts do it for me. (I don't think its that bad).
        StartCoroutine(LoadPlayerSceneData());
        StartCoroutine(LoadBuildGameSystemSettings());
    }

    private IEnumerator LoadBuildGameSystemSettings()
    {
        while (!isBuildingSystemLoaded)
        {
            if (GameManager.Instance.buildSystemBase == null)
            {
                yield return new WaitForSeconds(0.1f);
                continue;
            }
            else
            {
                isBuildingSystemLoaded = true;
            }
        }
        // Reset so the next load waits for the build system of the scene it loads.
        isBuildingSystemLoaded = false;
        GameManager.Instance.buildSystemBase.Load(_saveGameSessionData.SceneSaveData);
        yield return null;
    }

    private IEnumerator LoadPlayerSceneData()
    {
        while (!isPlayerMovementLoaded)
        {
            if (GameManager.Instance.playerMovement == null)
            {
                yield return new WaitForSeconds(0.1f);
                continue;
            }
            else
            {
                isPlayerMovementLoaded = true;
            }
        }
        isPlayerMovementLoaded = false;
        GameManager.Instance.playerMovement.Load(_saveGameSessionData.SceneSaveData.PlayerSceneData);
        yield return null;
    }

    private void HandlePlayerPrefsLoadData()
    {
        GameManager.Instance.LoadUserPrefs(_playerSettingsSaveData);
    }

    // Sort and return the list of files with details in the save location folder.
    public List<SaveFile> ReturnFileList()
    {
        // Deal with files here, magic.
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        FileInfo[] info = dir.GetFiles("*.fact");
        // Newest first by last write time.
        Array.Sort(info, delegate(FileInfo a, FileInfo b) { return b.LastWriteTime.CompareTo(a.LastWriteTime); });

        List<SaveFile> saveFiles = new List<SaveFile>();
        foreach (FileInfo file in info)
        {
            // Strips ".fact"; every entry has it because of the search pattern.
            string name = file.Name.Substring(0, file.Name.Length - 5);
            saveFiles.Add(new SaveFile(name, file.LastWriteTime.ToShortDateString() + " " + file.LastWriteTime.ToShortTimeString()));
        }

        return saveFiles;
    }
    #endregion


    [Serializable]
    public struct GameSessionSaveData
    {
        public SceneSaveData SceneSaveData;
    }

}
