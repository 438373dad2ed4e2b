using UnityEngine;

/// <summary>
/// An arrow that shows a flow direction by sliding along its facing: In arrows slide up to their
/// point, Out arrows slide away from it.
/// </summary>
public class DirectionalArrow : MonoBehaviour
{
    public enum ArrowMovingDirection
    {
        In,
        Out
    }

    [SerializeField] private float travel = 2f;
    [SerializeField] private float cycleSeconds = 1f;

    private ArrowMovingDirection direction;
    private float cycle;

    public void GetStarted(ArrowMovingDirection _direction)
    {
        direction = _direction;
        cycle = 0;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        cycle = (cycle + Time.deltaTime / cycleSeconds) % 1f;
        float offset = direction == ArrowMovingDirection.In ? cycle - 1 : cycle;
        transform.localPosition = Vector3.forward * offset * travel;
    }
}
