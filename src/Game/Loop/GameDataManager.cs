/*
 * Keeps each connected player's data and team in two synced dictionaries keyed by connection, and
 * mirrors changes into each client's interface. The server adds, removes and edits entries. After
 * each change it marks the entry dirty so it is synced, then sends an observer RPC so clients
 * spawn, despawn or update the player's view and list tab through InterfaceManager. A joining
 * player gets the existing roster through a broadcast that only the targeted client acts on.
 * Adding a score raises an event carrying the scorer's team.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General;
using General.Interface;
using UnityEngine;

namespace Game.Loop 
{
    public class GameDataManager : NetworkBehaviour
    {
        /// <summary>
        /// Player data keyed by connection. AddPlayerData and RemovePlayerData add and remove keys
        /// here and in _playerTeams together, so the two hold the same keys.
        /// </summary>
        public readonly SyncDictionary<NetworkConnection, GamePlayerData> _playerData = 
            new SyncDictionary<NetworkConnection, GamePlayerData>();
        /// <summary>
        /// Team of each player, kept apart from the player data; the team changes only through
        /// ChangePlayerTeam.
        /// </summary>
        public readonly SyncDictionary<NetworkConnection, TeamType> _playerTeams = 
            new SyncDictionary<NetworkConnection, TeamType>();

        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one returned.
        /// </summary>
        public static GameDataManager Instance;

        /// <summary>
        /// Raised on the server by AddScore with the scoring player's team, if that player has a
        /// team entry.
        /// </summary>
        public event Action<TeamType> OnPlayerDoKillEvent;

        public override void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Writes each player's name, character index and score to the log, or a single message
        /// when no players are stored.
        /// </summary>
        private void ShowPlayerData()
        {
            foreach (var player in _playerData)
            {
                Debug.Log($"{player.Value.Name} {player.Value.IndexCharacter.ToString()} {player.Value.Score.ToString()} ");
            }
            if (_playerData.Count == 0)
            {
                Debug.Log("No player data");
            }
        }

        private void ShowPlayerTeams()
        {
            var teamCounts = GetAllTeamCounts();
// Looks up all three teams directly; GetAllTeamCounts seeds every enum value with zero, so none of
// these lookups fails on an empty roster.
Debug.Log($"Синяя команда: {teamCounts[TeamType.Blue]}, Красная команда: {teamCounts[TeamType.Red]}, Без команды: {teamCounts[TeamType.None]}");
        }

        [Server]
        private void ModifyData(NetworkConnection connection, int index)
        {
            // Unknown connections are ignored. The value is edited in place, so Dirty is what
            // queues the changed entry for sync to clients.
            if (_playerData.TryGetValue(connection, out var data))
            {
                data.IndexCharacter = index;
                _playerData.Dirty(connection);
            }
        }

        /// <summary>
        /// In FishNet a trailing NetworkConnection parameter on a server RPC is filled on the
        /// server with the sender's connection, so the caller can only change its own entry.
        /// </summary>
        [Client]
        [ServerRpc(RequireOwnership = false)]
        private void Server_ModifyData(int index, NetworkConnection connection = null) => 
            ModifyData(connection, index);

        /// <summary>
        /// Rejects a null connection or data, a connection already stored, an invalid connection
        /// and ClientId -1. Duplicates return silently; the last two log an error. On success it
        /// stores data and team, announces the new player to other clients, then sends the new
        /// player every existing player.
        /// </summary>
        public void AddPlayerData(NetworkConnection connection, GamePlayerData data, TeamType teamType)
        {
            if (connection == null || data == null)
                return;

            if (_playerData.ContainsKey(connection))
            {
                return;
            }

            if (!connection.IsValid())
            {
                Debug.LogError("Connection is not valid");
                return;
            }

            if (connection.ClientId == -1)
            {
                Debug.LogError("Connection is not valid because ClientId is -1");
                return;
            }
            
            _playerData.Add(connection, data);
            _playerTeams.Add(connection, teamType);
            
            Observer_OnPlayerAdded(connection, data, teamType);
            
            // Must follow the Add calls above. The loop inside skips the new connection, so the
            // new player is not sent itself twice.
            SendExistingPlayersToNewPlayer(connection);
        }

        /// <summary>
        /// Linear search over the synced dictionary. An unknown connection yields the default value
        /// rather than throwing.
        /// </summary>
        public GamePlayerData GetPlayerData(NetworkConnection connection) => 
            _playerData.FirstOrDefault(x => x.Key == connection).Value;
        
        /// <summary>
        /// ExcludeServer keeps this from running on the server's own client; each remote client
        /// spawns a view and a list tab for the added player.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnPlayerAdded(NetworkConnection connection, GamePlayerData data, TeamType teamType)
        {
            var interfaceManager = InterfaceManager.Instance;

            // A client with no team yet gets every player from Observer_SendExistingPlayerToNewPlayer once it spawns
            if (interfaceManager != null && interfaceManager.Character.Info.TeamType == TeamType.None)
            {
                return;
            }

            if (interfaceManager != null)
            {
                interfaceManager.PlayerView.SpawnPlayerView(connection, data.IndexCharacter, teamType);
            }
            else
            {
                Debug.LogError("InterfaceManager.Instance равен null!");
            }

            if (interfaceManager != null)
            {
                interfaceManager.PlayerList.SpawnPlayerInfoTab(connection, data, teamType);
            }
            else
            {
                Debug.LogError("InterfaceManager.Instance равен null для PlayerList!");
            }
            
        }
        
        /// <summary>
        /// Observer RPCs go to every client, so each existing player is broadcast with the new
        /// player's connection as target. Only that client acts on it. With N stored players this
        /// sends N-1 RPCs.
        /// </summary>
        [Server]
        private void SendExistingPlayersToNewPlayer(NetworkConnection newPlayerConnection)
        {
            foreach (var playerData in _playerData)
            {
                if (playerData.Key != newPlayerConnection)
                {
                    var teamType = GetPlayerTeam(playerData.Key);
                    Observer_SendExistingPlayerToNewPlayer(newPlayerConnection, playerData.Key, playerData.Value, teamType);
                }
            }
        }

        /// <summary>
        /// Falls back to TeamType.None when the connection has no team entry.
        /// </summary>
        [Server]
        public TeamType GetPlayerTeam(NetworkConnection connection)
        {
            if (_playerTeams.TryGetValue(connection, out var teamType))
            {
                return teamType;
            }
            return TeamType.None;
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_SendExistingPlayerToNewPlayer(NetworkConnection targetConnection, NetworkConnection existingPlayerConnection, GamePlayerData data, TeamType teamType)
        {
            // Every other client drops the message, since it was meant only for the newly joined
            // player.
            if (targetConnection != InstanceFinder.ClientManager.Connection)
            {
                return;
            }

            var interfaceManager = InterfaceManager.Instance;
            if (interfaceManager != null)
            {
                interfaceManager.PlayerView.SpawnPlayerView(existingPlayerConnection, data.IndexCharacter, teamType);
            }

            if (interfaceManager != null)
            {
                interfaceManager.PlayerList.SpawnPlayerInfoTab(existingPlayerConnection, data, teamType);
            }
        }


        /// <summary>
        /// A null connection logs an error. An unknown connection does nothing. Otherwise both
        /// entries are removed, both dictionaries are fully resent, and clients despawn the
        /// player's view and tab.
        /// </summary>
        [Server]
        public void RemovePlayerData(NetworkConnection connection)
        {
            if (connection == null)
            {
                Debug.LogError("Connection is null");
                return;
            }
            
            if (_playerData.ContainsKey(connection))
            {
                _playerData.Remove(connection);
                _playerTeams.Remove(connection);
                
                _playerData.DirtyAll();
                _playerTeams.DirtyAll();

                Observer_OnPlayerRemoved(connection);
                
                UpdateTeamCounts();
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnPlayerRemoved(NetworkConnection connection)
        {
            var interfaceManager = InterfaceManager.Instance;

            if (interfaceManager != null)
            {
                interfaceManager.PlayerView.DespawnPlayerView(connection);
                interfaceManager.PlayerList.DespawnPlayerInfoTab(connection);
            }
        }
        
        /// <summary>
        /// Unlike ModifyData, this also tells observers, including the host's client, to refresh
        /// the character in the view and the list.
        /// </summary>
        [Server]
        public void ChangeIndexCharacter(NetworkConnection connection, int index)
        {
            if (_playerData.TryGetValue(connection, out var data))
            {
                data.IndexCharacter = index;
                _playerData.Dirty(connection);

                Observer_OnIndexCharacterChange(connection, index);
            }
        }
        
        /// <summary>
        /// Requires the connection to be non-null and present in both dictionaries; each failure
        /// logs an error and changes nothing. Only the team changes; the player data is left as it
        /// is.
        /// </summary>
        [Server]
        public void ChangePlayerTeam(NetworkConnection connection, TeamType newTeamType)
        {
            if (connection == null)
            {
                Debug.LogError("Connection is null in ChangePlayerTeam");
                return;
            }

            if (!_playerData.ContainsKey(connection))
            {
                Debug.LogError($"Player data not found for connection {connection.ClientId}");
                return;
            }

            if (!_playerTeams.ContainsKey(connection))
            {
                Debug.LogError($"Player team not found for connection {connection.ClientId}");
                return;
            }

            _playerTeams[connection] = newTeamType;
            _playerTeams.Dirty(connection);

            Observer_OnPlayerTeamChanged(connection, newTeamType);
        }

        /// <summary>
        /// The connection is supplied by FishNet as the requesting client, so a client can only
        /// move itself.
        /// </summary>
        [Client]
        [ServerRpc(RequireOwnership = false)]
        public void RequestTeamChange(TeamType newTeamType, NetworkConnection connection = null)
        {
            ChangePlayerTeam(connection, newTeamType);
        }

        /// <summary>
        /// Adds one to the stored score (for example 4 becomes 5), syncs it and sends the new value
        /// to clients. The team event is checked separately, so it fires whenever a team entry
        /// exists.
        /// </summary>
        [Server]
        public void AddScore(NetworkConnection connection)
        {
            int score = 0;
            if (_playerData.TryGetValue(connection, out var data))
            {
                score = data.Score + 1;
                data.Score = score;
                _playerData.Dirty(connection);
                Observer_OnScoreChange(connection, score);
            }

            if (_playerTeams.TryGetValue(connection, out var teamType))
            {
                OnPlayerDoKillEvent?.Invoke(teamType);
            }
        }
        
        /// <summary>
        /// Resets every stored player's score to zero and tells clients the new value for each one.
        /// </summary>
        [Server]
        public void OnMapTypeChanged()
        {
            foreach (var player in _playerData)
            {
                if (_playerData.TryGetValue(player.Key, out var data))
                {
                    data.Score = 0;
                    _playerData.Dirty(player.Key);
                    Observer_OnScoreChange(player.Key, 0);
                }
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        private void Observer_OnScoreChange(NetworkConnection connection, int score)
        {
            var interfaceManager = InterfaceManager.Instance;
            if (interfaceManager != null)
            {
                interfaceManager.PlayerList.SetScore(connection, score);
                // Only for the local player's own score: the value is kept as the last score and
                // progress is saved.
                if (InstanceFinder.ClientManager.Connection == connection)
                {
                    YG.YG2.saves.PlayerLastScore = score;
                    YG.YG2.SaveProgress();
                }
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        public void Observer_OnPlayerDeath(NetworkConnection connection, bool isDead) => 
            OnPlayerDeath(connection, isDead);

        /// <summary>
        /// Tints the player's preview with the dead or alive colour from the shared constants. It
        /// is public so it can run directly as well as through Observer_OnPlayerDeath.
        /// </summary>
        public void OnPlayerDeath(NetworkConnection connection, bool isDead)
        {
            var interfaceManager = InterfaceManager.Instance;
            if (interfaceManager != null)
            {
                Color color = isDead ? 
                    GeneralFunc.Instance.Const.ColorDead : GeneralFunc.Instance.Const.ColorAlive;
                
                interfaceManager.PlayerView.ChangeColorPreview(connection, color);
            }
        }
        
        /// <summary>
        /// No ExcludeServer here, so the host's own client also updates its view and list.
        /// </summary>
        [ObserversRpc]
        private void Observer_OnIndexCharacterChange(NetworkConnection connection, int index)
        {
            if (InterfaceManager.Instance != null)
            {
                InterfaceManager.Instance.PlayerView.ChangeIndexCharacter(connection, index);
                InterfaceManager.Instance.PlayerList.ChangeIndexCharacter(connection, index);
            }
            else
            {
                Debug.LogWarning("InterfaceManager.Instance равен null для PlayerView!");
            }
        }
        
        /// <summary>
        /// RunLocally makes the server run this body itself as well. On that run
        /// IsServerInitialized is true, so only the local-connection branch can act there.
        /// </summary>
        [ObserversRpc(ExcludeServer = true, RunLocally = true)]
        private void Observer_OnPlayerTeamChanged(NetworkConnection connection, TeamType newTeamType)
        {
            // For the local player's own connection the interface handles the change itself, and
            // the view is not rebuilt here.
            if (connection == InstanceFinder.ClientManager.Connection)
            {
                InterfaceManager.Instance.PlayerView.OnPlayerTeamChanged(connection);
                InterfaceManager.Instance.PlayerList.OnPlayerTeamChanged(connection);
                return;
            }

            var interfaceManager = InterfaceManager.Instance;
            if (IsServerInitialized)
            {
                return;
            }
            if (interfaceManager != null)
            {
                // Other players are despawned and respawned under the new team. A connection with
                // no synced data yet skips the rebuild.
                if (_playerData.TryGetValue(connection, out var data))
                {
                    interfaceManager.PlayerView.DespawnPlayerView(connection);
                    interfaceManager.PlayerList.DespawnPlayerInfoTab(connection);

                    interfaceManager.PlayerView.SpawnPlayerView(connection, data.IndexCharacter, newTeamType);
                    interfaceManager.PlayerList.SpawnPlayerInfoTab(connection, data, newTeamType);
                }
                UpdateTeamCounts();
            }
            else
            {
                Debug.LogWarning("InterfaceManager.Instance равен null в Observer_OnPlayerTeamChanged!");
            }
        }

        /// <summary>
        /// Every enum value starts at zero, so all teams appear in the result. For example, two
        /// Blue players and one with no team give Blue 2, Red 0, None 1.
        /// </summary>
        public Dictionary<TeamType, int> GetAllTeamCounts()
        {
            var teamCounts = new Dictionary<TeamType, int>();
            foreach (TeamType teamType in Enum.GetValues(typeof(TeamType)))
            {
                teamCounts[teamType] = 0;
            }

            foreach (var playerTeam in _playerTeams)
            {
                teamCounts[playerTeam.Value]++;
            }
            return teamCounts;
        }

        [Server]
        public void UpdateTeamCounts()
        {
            var teamCounts = GetAllTeamCounts();
        }
    }
}
