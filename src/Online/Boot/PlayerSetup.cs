/*
 * Does nothing yet besides subscribing to the spawner's spawn event while enabled and
 * unsubscribing on disable; the handler it attaches has an empty body.
 */
using UnityEngine;
using FishNet.Object;
using UnityEngine.SceneManagement;

namespace Online.Boot
{
    public class PlayerSetup : NetworkBehaviour
    {
        [SerializeField] private PlayerSpawnerOnline _playerSpawnerOnline;

        private void OnEnable()
        {
            _playerSpawnerOnline.OnSpawned += OnSpawnedPlayer;
        }


        private void OnDisable()
        {
            _playerSpawnerOnline.OnSpawned -= OnSpawnedPlayer;
        }

        private void OnSpawnedPlayer(NetworkObject networkObject)
        {
        }
    }
}
