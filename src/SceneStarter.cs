using UnityEngine;
using UnityEngine.SceneManagement;

// To set a script above others, set script order value i.e. -100
[DefaultExecutionOrder(-100)]
public class SceneStarter : MonoBehaviour
{
    /// <summary>
    /// Loading scene 0 replaces everything, so opening this scene directly restarts through the
    /// boot scene that creates GameManager.
    /// </summary>
    void Awake()
    {
        // safeguard if another way triggers the start of the main scene. We don't want to load stuff in the wrong order
        if (GameManager.Instance == null)
        {
            Debug.Log("Game Manager Not Initiated");
            SceneManager.LoadScene(0);
        }
    }
}
