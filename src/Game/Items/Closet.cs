/*
 * Opens the closet when something enters and, on the server, refills that character's health and
 * ammo. TriggerInvoker calls Enter from its trigger. Each peer that runs Enter plays the
 * animation, and clients also play the sound scaled by the sound setting. The method then stops
 * unless the server is initialized.
 */
using FishNet.Object;
using Game.Enemy;
using General.Interface;
using UnityEngine;

namespace Game.Items
{
    [SelectionBase] 
    public class Closet : NetworkBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private AudioSource _audioSource;
        private float _volumeDefault;

        // Start is called before the first frame update
        void Start()
        {
            // Keeps the inspector volume so that each play scales from it and not from a volume
            // scaled earlier.
            _volumeDefault = _audioSource.volume;
        }


        public void Enter(Collider other)
        {
            _animator.SetTrigger("isOpen");

            //Client
            if (base.IsClientInitialized)
            {
                // The null-conditional makes this comparison false when no InterfaceManager
                // instance exists, so no sound plays.
                if (InterfaceManager.Instance?.Setting.SoundVolume > 0)
                {
                    _audioSource.volume = _volumeDefault * InterfaceManager.Instance.Setting.SoundVolume;
                    _audioSource.Play();
                }
            }

            //Server
            if (!base.IsServerInitialized)
                return;
            
            // Both components are looked up under the root of the entering collider, and if either
            // is missing the server work ends.
            IWeaponHandler weapon = other.transform.root.GetComponentInChildren<WeaponHandler>();
            Enemy.Enemy enemy = other.transform.root.GetComponentInChildren<Enemy.Enemy>();
            if (enemy == null)
            {
                return;
            }
            if (weapon == null)
            {
                return;
            }

            //Health
            int maxHealth = enemy.GetMaxHealth();
            int health = enemy.GetCurrentHealth();
            if (health < maxHealth)
            {
                // Passes the full max health as the amount, not the missing difference.
                enemy.AddHealth(maxHealth, false);
            }

            //Ammo
            if (weapon.IsFullAmmo())
            {
                Debug.Log("IsFullAmmo");
                return;
            }
            NetworkBehaviour networkBehaviour = weapon as NetworkBehaviour;
            if (networkBehaviour != null)
            {
                // The owner connection is read through NetworkBehaviour, so a handler that is not
                // one gets no ammo; the amount is a fixed 3000.
                weapon.OnlyServer_AddAmmo(networkBehaviour.Owner, 3000);
            }
        }
    }
}
