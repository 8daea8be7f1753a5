/*
 * Turns its object about its own Y axis at a steady speed per second.
 */
using UnityEngine;

namespace Bihar
{
    public class Spinner : MonoBehaviour
    {
        public float degreesPerSecond = 540f;

        void Update() => transform.Rotate(0, degreesPerSecond * Time.deltaTime, 0, Space.Self);
    }
}
