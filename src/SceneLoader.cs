using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Runs Awake before default scripts so Instance exists when they start.
/// </summary>
[DefaultExecutionOrder(-100)]
public class SceneLoader : MonoBehaviour
{
    public static SceneLoader Instance { get; private set; }

    [Header("Scene Names")]
    [SerializeField] private string persistentManagersScene = "0-Managers";
    [SerializeField] private string persistentUIScene = "1-PersistentUI";
    [SerializeField] private string mainScene = "2-MainScene";

    [Header("Settings")]
    [SerializeField] private float minimumLoadTime = 0.8f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Only the first instance loads the UI scene; duplicates remove their whole
            // GameObject.
            StartCoroutine(InitializeScenes());
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator InitializeScenes()
    {
        // Managers are loaded by Unity automatically through the folder path

        // Load PersistentUIScene first
        if (!SceneManager.GetSceneByName(persistentUIScene).isLoaded)
        {
            yield return SceneManager.LoadSceneAsync(persistentUIScene, LoadSceneMode.Additive);
        }
    }

    public void LoadScene(string sceneName)
    {
        StartCoroutine(LoadSceneAsync(sceneName));
    }

    public void LoadMainScene()
    {
        bool isAlreadyLoaded = false;

        // Loop through all loaded scenes
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (scene.name == mainScene)
            {
                isAlreadyLoaded = true;
                break;
            }
        }


        if (!isAlreadyLoaded)
        {
            StartCoroutine(LoadSceneAsync(mainScene));
        }
    }

    public void LoadSession(string _fileName)
    {
        StartCoroutine(LoadSessionAsync(mainScene,_fileName));
    }

    public void UnloadMainScene()
    {
        bool isAlreadyLoaded = false;

        // Loop through all loaded scenes
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (scene.name == mainScene)
            {
                isAlreadyLoaded = true;
                break;
            }
        }

        if (isAlreadyLoaded)
        {
            SceneManager.UnloadSceneAsync(mainScene);
        }
    }

    /// <summary>
    /// Unloads every scene except managers and UI, including the main scene, before loading the
    /// requested one.
    /// </summary>
    private IEnumerator LoadSceneAsync(string sceneName)
    {
        float startTime = Time.time;

        // Show loading screen
        UIManager.Instance.ShowLoading();

        // Unload all additive scenes except managers and UI, from the end, since unloading
        // shortens the list
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            Scene loadedScene = SceneManager.GetSceneAt(i);
            if (loadedScene.name != persistentManagersScene &&
                loadedScene.name != persistentUIScene)
            {
                yield return SceneManager.UnloadSceneAsync(loadedScene);
            }
        }

        // Load the new scene
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        // Activation is held back so the loading screen stays up for at least minimumLoadTime
        // seconds.
        asyncLoad.allowSceneActivation = false;

        // Wait for both minimum load time and scene load progress
        while (asyncLoad.progress < 0.3f || (Time.time - startTime) < minimumLoadTime)
        {
            yield return null;
        }

        // Allow scene activation
        asyncLoad.allowSceneActivation = true;

        // Wait for scene to finish loading
        yield return asyncLoad;

        // Set the main scene as active
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));

        // The loading screen closes once the scene is in.
        UIManager.Instance.ClearUI();
    }

    private IEnumerator LoadSessionAsync(string sceneName, string _fileName)
    {

        // Show loading screen
        UIManager.Instance.ShowLoading();

        float startTime = Time.time;

        // Unload all additive scenes except managers and UI, from the end, since unloading
        // shortens the list
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            Scene loadedScene = SceneManager.GetSceneAt(i);
            if (loadedScene.name != persistentManagersScene &&
                loadedScene.name != persistentUIScene)
            {
                yield return SceneManager.UnloadSceneAsync(loadedScene);
            }
        }

        // Load the new scene
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        asyncLoad.allowSceneActivation = false;



        // Wait for both minimum load time and scene load progress
        while (asyncLoad.progress < 0.3f || (Time.time - startTime) < minimumLoadTime)
        {
            yield return null;
        }

        // Allow scene activation
        asyncLoad.allowSceneActivation = true;

        // Wait for scene to finish loading
        yield return asyncLoad;

        // Retried every frame because SetActiveScene returns false until the scene is fully
        // loaded.
        while (!SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName)))
        {
            yield return null;
        }
            
        // LoadGameSession is reached only after activation, so its LoadMainScene call sees the
        // scene loaded and does not reload it.
        SaveSystem.Instance.LoadGameSession(_fileName);
        UIManager.Instance.ClearUI();
    }
}
