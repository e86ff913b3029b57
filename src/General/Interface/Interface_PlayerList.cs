/*
 * Keeps the in-match scoreboard of player tabs split into two lists: the local player's team and
 * everyone else. Network code drives it through SpawnPlayerInfoTab, Sync, SetScore,
 * DespawnPlayerInfoTab and OnPlayerTeamChanged, and the two lists are the only record of which tab
 * belongs to which connection. After a change, tabs are re-sorted by score, their sibling order is
 * rewritten, and the count texts are refreshed. The local team is read from InterfaceManager's
 * current character each time, so that character must exist before tabs are spawned.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using Game.Enemy;
using Game.Loop;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_PlayerList : Interface_Base
    {
        /// <summary>
        /// Tabs with team Blue are instantiated under this parent; every other team, including
        /// None, goes under _parentRight.
        /// </summary>
        [SerializeField] private Transform _parentLeft;
        [SerializeField] private Transform _parentRight;
        [SerializeField] private GameObject _prefab;
        [SerializeField] private Text _textCountPlayersLeft;
        [SerializeField] private Text _textCountPlayersRight;
        
        /// <summary>
        /// Holds tabs whose team equalled the local character's team when they were added; the
        /// enemy list holds the rest. Both are kept sorted by descending score, matching the
        /// sibling order under their parents.
        /// </summary>
        private List<PlayerInfoTabCollector> _playersMyTeam = new List<PlayerInfoTabCollector>();
        private List<PlayerInfoTabCollector> _playersEnemyTeam = new List<PlayerInfoTabCollector>();
        
        private void Awake()
        {
            Disable();
            UpdatePlayerCounts();
        }

        public void Unsubscribe()
        {
            ClearAllPlayers();
        }

        public void SpawnPlayerInfoTab(NetworkConnection connection, GamePlayerData playerData, TeamType teamType)
        {
            if (!connection.IsValid())
            {
                Debug.LogWarning($"Player with connection {connection.ClientId} is not valid");
                return;
            }

            // ClientId -1 is rejected separately, even when IsValid passed.
            if (connection.ClientId == -1)
            {
                Debug.LogWarning($"Player with connection {connection.ClientId} is not valid because ClientId is -1");
                return;
            }
            
            // A connection already present in either list is ignored, so Sync and single spawn
            // events can overlap without doubling a tab. The null test skips destroyed tabs.
            bool isPlayerAlreadySpawned =
                _playersMyTeam.Any(x => x != null && x.Connection == connection) ||
                _playersEnemyTeam.Any(x => x != null && x.Connection == connection);

            if (isPlayerAlreadySpawned)
            {
                return;
            }

            Transform parent = teamType == TeamType.Blue ? _parentLeft : _parentRight;
            PlayerInfoTabCollector newPlayer = Instantiate(_prefab, parent).GetComponent<PlayerInfoTabCollector>();
            
            newPlayer.Set(
                connection,
                playerData.Level,
                playerData.Name,
                teamType,
                playerData.IndexCharacter,
                playerData.Score
            );

            // The list is picked by comparing with the local team, independently of the parent
            // above. A Blue player goes left in every case, but into _playersMyTeam only when the
            // local character is Blue too.
            bool isMyTeam = teamType == InterfaceManager.Instance.Character.Info.TeamType;
            if (isMyTeam)
            {
                _playersMyTeam.Add(newPlayer);
            }
            else
            {
                _playersEnemyTeam.Add(newPlayer);
            }

            newPlayer.transform.localScale = Vector3.one;
            SortPlayersByScore();
            UpdatePlayerCounts();
        }
        
        /// <summary>
        /// Searches the own-team list, then the enemy list. On a hit, the score is stored and both
        /// lists are re-sorted, so the tab can move. An unknown connection only logs.
        /// </summary>
        public void SetScore(NetworkConnection connection, int score)
        {
            PlayerInfoTabCollector player = _playersMyTeam.FirstOrDefault(x => x.Connection == connection);
            if (player == null)
            {
                player = _playersEnemyTeam.FirstOrDefault(x => x.Connection == connection);
            }
            
            if (player != null)
            {
                player.SetScore(score);
                SortPlayersByScore();
            }
            else
            {
                Debug.LogWarning($"SetScore: {connection.ClientId} {score}");
            }
        }
        
        /// <summary>
        /// OrderByDescending is stable, so equal scores keep their previous order. For example,
        /// scores 10, 30, 20 become 30, 20, 10 and get sibling indices 0, 1, 2.
        /// </summary>
        private void SortPlayersByScore()
        {
            _playersMyTeam = _playersMyTeam.OrderByDescending(x => x.Score).ToList();
            _playersEnemyTeam = _playersEnemyTeam.OrderByDescending(x => x.Score).ToList();

            UpdatePlayerOrderInHierarchy();
        }

        /// <summary>
        /// A null entry is skipped but still uses up its index.
        /// </summary>
        private void UpdatePlayerOrderInHierarchy()
        {
            for (int i = 0; i < _playersMyTeam.Count; i++)
            {
                if (_playersMyTeam[i] != null)
                {
                    _playersMyTeam[i].transform.SetSiblingIndex(i);
                }
            }

            for (int i = 0; i < _playersEnemyTeam.Count; i++)
            {
                if (_playersEnemyTeam[i] != null)
                {
                    _playersEnemyTeam[i].transform.SetSiblingIndex(i);
                }
            }
        }

        /// <summary>
        /// Fills only an empty list: if any tab exists, the whole sync is skipped rather than
        /// merged. Each team comes from an Enemy component on the connection's first object.
        /// Without one, the team stays None, which puts the tab under _parentRight and in the enemy
        /// list.
        /// </summary>
        public void Sync(FishNet.Object.Synchronizing.SyncDictionary<NetworkConnection, GamePlayerData> playerData)
        {
            if (_playersMyTeam.Count > 0 || _playersEnemyTeam.Count > 0)
            {
                Debug.LogWarning("Player list is not empty, skipping sync to avoid duplicates");
                return;
            }

            foreach (var kvp in playerData)
            {
                TeamType teamType = TeamType.None;
                if (kvp.Key.FirstObject != null)
                {
                    if (kvp.Key.FirstObject.TryGetComponent(out Enemy enemy))
                    {
                        teamType = enemy.GetTeam();
                    }
                }
                else
                {
                    Debug.LogWarning($"FirstObject is null for connection {kvp.Key.ClientId}");
                }
                
                SpawnPlayerInfoTab(kvp.Key, kvp.Value, teamType);
            }
            
            SortPlayersByScore();
            UpdatePlayerCounts();
        }
        
        /// <summary>
        /// Removes the first match found in either list and stops. The order of the remaining tabs
        /// is unchanged, so no re-sort is needed. An unknown connection does nothing.
        /// </summary>
        public void DespawnPlayerInfoTab(NetworkConnection connection)
        {
            for (int i = 0; i < _playersMyTeam.Count; i++)
            {
                if (_playersMyTeam[i] != null && _playersMyTeam[i].Connection == connection)
                {
                    Destroy(_playersMyTeam[i].gameObject);
                    _playersMyTeam.RemoveAt(i);
                    UpdatePlayerCounts();
                    return;
                }
            }

            for (int i = 0; i < _playersEnemyTeam.Count; i++)
            {
                if (_playersEnemyTeam[i] != null && _playersEnemyTeam[i].Connection == connection)
                {
                    Destroy(_playersEnemyTeam[i].gameObject);
                    _playersEnemyTeam.RemoveAt(i);
                    UpdatePlayerCounts();
                    return;
                }
            }
        }
        
        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, but the lists are emptied at once,
        /// so a spawn right after this is not blocked by the duplicate check.
        /// </summary>
        public void ClearAllPlayers()
        {
            foreach (var player in _playersMyTeam)
            {
                if (player != null)
                {
                    Destroy(player.gameObject);
                }
            }
            
            foreach (var player in _playersEnemyTeam)
            {
                if (player != null)
                {
                    Destroy(player.gameObject);
                }
            }

            _playersMyTeam.Clear();
            _playersEnemyTeam.Clear();
            UpdatePlayerCounts();
        }

        /// <summary>
        /// Maps the lists to the texts by local team. For example, 3 own tabs and 5 enemy tabs give
        /// left 3 and right 5 for Blue, and left 5 and right 3 for Red. With no InterfaceManager,
        /// the team is None and the Red mapping applies. Each text is the count plus GetAddable's
        /// suffix.
        /// </summary>
        private void UpdatePlayerCounts()
        {
            if (GeneralFunc.Instance == null)
            {
                Debug.LogWarning("GeneralFunc.Instance is null in UpdatePlayerCounts");
                return;
            }
            
            TeamType myTeamType = TeamType.None;
            if (InterfaceManager.Instance != null)
            {
                myTeamType = InterfaceManager.Instance.Character.Info.TeamType;
            }
            
            int leftCount = _playersEnemyTeam.Count;
            int rightCount = _playersMyTeam.Count;
            
            switch (myTeamType)
            {
                case TeamType.Blue:
                    leftCount = _playersMyTeam.Count;
                    rightCount = _playersEnemyTeam.Count;
                    break;
                case TeamType.Red:
                    leftCount = _playersEnemyTeam.Count;
                    rightCount = _playersMyTeam.Count;
                    break;
            }

            if (_textCountPlayersLeft != null)
            {
                _textCountPlayersLeft.text = leftCount.ToString() + GeneralFunc.Instance.GetAddable(leftCount);
            }
            
            if (_textCountPlayersRight != null)
            {
                _textCountPlayersRight.text = rightCount.ToString() + GeneralFunc.Instance.GetAddable(rightCount);
            }
        }
        
        /// <summary>
        /// Only the own-team list is searched, so a connection in the enemy list is left unchanged.
        /// </summary>
        public void ChangeIndexCharacter(NetworkConnection connection, int index)
        {
            PlayerInfoTabCollector player = _playersMyTeam.FirstOrDefault(x => x.Connection == connection);

            if (player != null)
            {
                player.SetIndexCharacter(index);
            }
        }
        
        /// <summary>
        /// Runs after a connection changed team, reading the local team as already updated. Former
        /// enemy tabs move to the own-team list, and former own-team tabs except the changed one
        /// move to the enemy list, each retagged. The changed tab joins the own team and is
        /// reparented to the new local side. It is found only if it was in the own-team list.
        /// </summary>
        public void OnPlayerTeamChanged(NetworkConnection connection)
        {
            var myTeamPlayers = new List<PlayerInfoTabCollector>();
            var enemyPlayers = new List<PlayerInfoTabCollector>();
            
            PlayerInfoTabCollector currentPlayer = null;
            
            for (int i = 0; i < _playersMyTeam.Count; i++)
            {
                if (_playersMyTeam[i].Connection != connection)
                {
                    myTeamPlayers.Add(_playersMyTeam[i]);
                }
                else
                {
                    currentPlayer = _playersMyTeam[i];
                }
            }
            
            for (int i = 0; i < _playersEnemyTeam.Count; i++)
            {
                enemyPlayers.Add(_playersEnemyTeam[i]);
            }
            
            _playersMyTeam.Clear();
            _playersEnemyTeam.Clear();

            Transform newParent = InterfaceManager.Instance.Character.Info.TeamType == TeamType.Blue ? _parentLeft : _parentRight;
            // The other team is the opposite of the local one: local Blue gives Red, and any other
            // local team gives Blue.
            TeamType newTeamType = InterfaceManager.Instance.Character.Info.TeamType == TeamType.Blue ? TeamType.Red : TeamType.Blue;
            TeamType myNewTeamType = InterfaceManager.Instance.Character.Info.TeamType;
            
            for (int i = 0; i < enemyPlayers.Count; i++)
            {
                PlayerInfoTabCollector player = enemyPlayers[i];
                _playersMyTeam.Add(player);
                player.SetTeam(myNewTeamType);
                player.transform.localScale = Vector3.one;
            }

            for (int i = 0; i < myTeamPlayers.Count; i++)
            {
                PlayerInfoTabCollector player = myTeamPlayers[i];
                _playersEnemyTeam.Add(player);
                player.SetTeam(newTeamType);
                player.transform.localScale = Vector3.one;
            }
            
            if (currentPlayer != null)
            {
                _playersMyTeam.Add(currentPlayer);
                currentPlayer.transform.SetParent(newParent);
                currentPlayer.SetTeam(myNewTeamType);
                currentPlayer.transform.localScale = Vector3.one;
            }

            SortPlayersByScore();
            UpdatePlayerCounts();
        }

        /// <summary>
        /// Returns 0 with a warning for an unknown connection, so a missing player looks the same
        /// as a score of 0.
        /// </summary>
        public int GetPlayerScore(NetworkConnection connection)
        {
            PlayerInfoTabCollector player = _playersMyTeam.FirstOrDefault(x => x.Connection == connection);
            if (player == null)
            {
                player = _playersEnemyTeam.FirstOrDefault(x => x.Connection == connection);
            }

            if (player != null)
            {
                return player.Score;
            }
            
            Debug.LogWarning($"Player with connection {connection.ClientId} not found in player list");
            return 0;
        }
    }
}
