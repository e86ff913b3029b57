/*
 * Spins the object about its negative local Y axis at rotationSpeed degrees per second,
 * independent of frame rate.
 */
using UnityEngine;

namespace LorvoTo
{
    public class Rotater : MonoBehaviour
    {
        public float rotationSpeed = 0;

        void Update ()
        {
            transform.Rotate(Vector3.down * rotationSpeed * Time.deltaTime);
        }
    }
}
