/*
 * Spins its object 10 degrees per second about its local Y axis.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(new Vector3(0.0f, 10.0f, 0.0f) * Time.deltaTime);
    }
}
