using FishNet.Object;
using Game.Enemy;
using UnityEngine;

namespace Game.Items
{
    public class TriggerInvoker : NetworkBehaviour
    {
        [SerializeField] private Closet _closet;

        private void OnTriggerEnter(Collider other)
        {
            // Only the root object is checked, so the player component has to sit on the root for
            // the closet to react.
            if (other.transform.root.GetComponent<Enemy.Enemy>() != null)
            {
                _closet.Enter(other);
            }
        }
    }
}
