/*
 * Each Return press spawns a copy of the rigidbody at this object's pose, sends it forward and
 * destroys it after 8 seconds.
 */
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    public class PrefabLauncher : MonoBehaviour
    {
        public Rigidbody ToLaunch;
        public float Force;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                Rigidbody launched = Instantiate(ToLaunch, transform.position, transform.rotation);
                // VelocityChange ignores mass, so Force is added directly as speed.
                launched.AddForce(transform.forward * Force, ForceMode.VelocityChange);
                Destroy(launched.gameObject, 8f);
            }
        }
    }
}
