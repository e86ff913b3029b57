/*
 * Inspector-held registry of one location's spawn points and blocking walls grouped by team, its
 * doors and its camera points, read through getters by LocationCollector. The private Find helpers
 * can rebuild these arrays from components found on this object and its children.
 */
using System;
using System.Linq;
using General;
using UnityEngine;

namespace Game.Loop
{
    [Serializable]
    public class LocationData : MonoBehaviour
    {
        [SerializeField] private LocationSpawnPoint[] _locationSpawnPoints;
        [SerializeField] private Door[] _door;
        [SerializeField] private BlockingWallData[] _blockingWalls;
        [SerializeField] private Transform[] _cameraPoints;
        

        public LocationSpawnPoint[] LocationSpawnPoints => _locationSpawnPoints;
        public Door[] Doors => _door;

        public BlockingWallData[] BlockingWalls => _blockingWalls;

        public Transform[] CameraPoints => _cameraPoints;

        /// <summary>
        /// Serializable so Unity shows and saves each team group inline in the inspector.
        /// </summary>
        [Serializable]
        public class BlockingWallData
        {
            [SerializeField] public TeamType _teamType;
            [SerializeField] public GameObject[] _blockingWalls;
            
            
            public TeamType TeamType => _teamType;

            public GameObject[] BlockingWalls => _blockingWalls;
        }

        [Serializable]
        public class LocationSpawnPoint
        {
            [SerializeField] public TeamType _teamType;
            [SerializeField] public Transform[] _spawnPoints;

            public Transform[] Points => _spawnPoints;
            public TeamType TeamType => _teamType;
        }
        private void FindAllDoor()
        {
            _door = GetComponentsInChildren<Door>();
        }

        private void FindAllSpawnPoints()
        {
            var spawnPoints = GetComponentsInChildren<SpawnPoint>();

            // GroupBy makes one LocationSpawnPoint per distinct TeamType, in order of first
            // appearance; for example spawns Blue, Yellow, Blue give two groups, Blue holding two
            // transforms.
            var groupedSpawnPoints = spawnPoints
                .GroupBy(sp => sp.TeamType)
                .Select(group => new LocationSpawnPoint
                {
                    _teamType = group.Key,
                    _spawnPoints = group.Select(sp => sp.transform).ToArray()
                });

            _locationSpawnPoints = groupedSpawnPoints.ToArray();

        }

        private void FindAllBlockingWalls()
        {
            var blockingWalls = GetComponentsInChildren<BlockingWall>();
            var groupedBlockingWalls = blockingWalls
                .GroupBy(wall => wall.TeamType)
                .Select(group => new BlockingWallData
                {
                    _teamType = group.Key,
                    _blockingWalls = group.Select(wall => wall.gameObject).ToArray()
                });
            _blockingWalls = groupedBlockingWalls.ToArray();
        }

        /// <summary>
        /// Each helper replaces its whole array, so entries set by hand in the inspector are
        /// discarded.
        /// </summary>
        private void FindAll()
        {
            FindAllDoor();
            FindAllSpawnPoints();
            FindAllBlockingWalls();
        }
    }
}
