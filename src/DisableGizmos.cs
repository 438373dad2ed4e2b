using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Awake run in the editor as well as in play mode.
/// </summary>
[ExecuteInEditMode] //WITHOUT THIS IT DOESNT WORK!
public class DisableGizmos : MonoBehaviour
{

    void Awake() //using void awake because I want this to run even in editor mode.
    {
    }
}
