/*
 * Per-location helper that reads spawn points, doors, blocking walls and camera points from a
 * LocationData and exposes the location's mode manager. Start fills whichever reference the
 * inspector left empty, taking LocationData from the parent and the mode manager from this object;
 * until then, or if none is found, the methods that need location data return null or do nothing.
 */
using System.Linq;
using FishNet.Managing;
using FishNet.Object;
using General;
using UnityEngine;

namespace Game.Loop
{
    /// <summary>
    /// Класс, который собирает все нужные данные для локации
    /// </summary>
    public class LocationCollector : MonoBehaviour
    {
        [SerializeField] private LocationData _locationData;
        [SerializeField] private ModesManager_Base _modesManager;
        
        public ModesManager_Base ModesManager => _modesManager;

        /// <summary>
        /// Null when no LocationData is assigned or found.
        /// </summary>
        public Transform[] CameraPoints => _locationData?.CameraPoints;

        private void Start()
        {
            Find();
        }

        private void Find()
        {
            if (_locationData == null)
            {
                _locationData = transform.parent.GetComponent<LocationData>();
            }
            
            if (_modesManager == null)
            {
                _modesManager = GetComponent<ModesManager_Base>();
            }
        }

        
        /// <summary>
        /// Checks every spawn group of the team, in a fresh random order each call, and returns the
        /// first point with no Enemy-layer collider nearby; null if all are taken or the team has
        /// no group. Example: points A, B, C shuffle to C, A, B, C is occupied, so A is returned.
        /// </summary>
        public Transform GetSpawnPoint(TeamType teamType)
        {
            if (_locationData == null)
                return null;

            foreach (var starterPoint in _locationData.LocationSpawnPoints)
            {
                if (starterPoint.TeamType == teamType)
                {
                    Transform[] points = starterPoint.Points;

                    // Перемешиваем массив, чтобы избежать предсказуемого порядка
                    var shuffledPoints = points.OrderBy(x => Random.value).ToArray();

                    for (int i = 0; i < shuffledPoints.Length; i++)
                    {
                        // The box is centred one unit up with half-extents 0.5, so it tests a unit
                        // cube from half a unit to one and a half units above the point.
                        Vector3 checkPosition = shuffledPoints[i].position + Vector3.up;
                        Vector3 boxSize = Vector3.one;

                        bool isOccupied = Physics.OverlapBox(checkPosition, boxSize / 2, Quaternion.identity, LayerMask.GetMask("Enemy")).Length > 0;

                        if (!isOccupied)
                        {
                            return shuffledPoints[i];
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Disables every wall of the given team and enables every wall of all other teams, so only
        /// that team's path is open on this client.
        /// </summary>
        [Client]
        public void OpenBlockingWall(TeamType teamType)
        {
            if (_locationData == null)
                return;

            for (int i = 0; i < _locationData.BlockingWalls.Length; i++)
            {
                var currentTeamType = _locationData.BlockingWalls[i].TeamType;
                if (currentTeamType == teamType)
                {
                    for (int j = 0; j < _locationData.BlockingWalls[i].BlockingWalls.Length; j++)
                    {
                        _locationData.BlockingWalls[i].BlockingWalls[j].SetActive(false);
                    }
                }
                else
                {
                    for (int j = 0; j < _locationData.BlockingWalls[i].BlockingWalls.Length; j++)
                    {
                        _locationData.BlockingWalls[i].BlockingWalls[j].SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Null entries in Doors are skipped; CloseDoor below walks the same array and closes each
        /// door.
        /// </summary>
        public void OpenDoor()
        {
            if (_locationData == null)
                return;

            for (int i = 0; i < _locationData.Doors.Length; i++)
            {
                if (_locationData.Doors[i] != null)
                {
                    _locationData.Doors[i].Open();
                }
            }
        }
        
        public void CloseDoor()
        {
            if (_locationData == null)
                return;

            for (int i = 0; i < _locationData.Doors.Length; i++)
            {
                if (_locationData.Doors[i] != null)
                {
                    _locationData.Doors[i].Close();
                }
            }
        }
    }
}
