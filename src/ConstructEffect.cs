using UnityEngine;

/// <summary>
/// A short effect when a machine starts: the effect object shows and grows for a moment, then hides.
/// </summary>
public class ConstructEffect : MonoBehaviour
{
    [SerializeField] private float duration = 0.5f;

    private float timeLeft;

    public void StartConstructEffect()
    {
        timeLeft = duration;
        transform.localScale = Vector3.zero;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (timeLeft <= 0) return;

        timeLeft -= Time.deltaTime;
        transform.localScale = Vector3.one * (1 - Mathf.Max(timeLeft, 0) / duration);
        if (timeLeft <= 0) gameObject.SetActive(false);
    }
}
