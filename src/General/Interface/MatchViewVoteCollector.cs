/*
 * Runs the map vote between matches: it builds one card per offered map, sends a click to the
 * server as a vote, and keeps the tallies in two synchronized dictionaries, one for votes per map
 * and one for the map each connection chose. The server records votes. When the shared vote timer
 * reaches zero, the server picks a winner and passes it to GameLoopManager.HideVoteMap, while
 * clients redraw counts and the countdown from the same sync and timer events.
 * MatchViewVoteManager drives it through Spawn and Despawn, and ticks and clicks are ignored while
 * its MapVoteState is false.
 */
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Loop;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace General.Interface
{

    public class MatchViewVoteCollector : NetworkBehaviour
    {
        public static MatchViewVoteCollector Instance;

        [SerializeField] private Transform _parent;
        [SerializeField] private GameObject _prefab;
        [SerializeField] private Text _textTimer;

        /// <summary>
        /// Caps the cards only when Spawn gets no preselected maps; a preselected list is used
        /// whole.
        /// </summary>
        const int MAX_MAP_TO_VOTE = 3;
        const float VOTE_DURATION = 20f;

        /// <summary>
        /// Cards on screen; they also decide which maps the server accepts votes for and which maps
        /// a no-vote winner is drawn from.
        /// </summary>
        private List<MatchViewVoteInfo> _voteInfos = new List<MatchViewVoteInfo>();
        private MatchMapType _currentPlayerVote;


        /// <summary>
        /// Votes per map. A map whose count falls to zero is removed rather than kept at zero, so
        /// an empty dictionary means no votes.
        /// </summary>
        public readonly SyncDictionary<MatchMapType, int> _voteCount = new SyncDictionary<MatchMapType, int>();
        /// <summary>
        /// Lets the server replace a connection's earlier vote instead of counting it twice.
        /// </summary>
        public readonly SyncDictionary<NetworkConnection, MatchMapType> _playerVotes = new SyncDictionary<NetworkConnection, MatchMapType>();

        /// <summary>
        /// Once set, later clicks are refused until Spawn resets it, so this client sends one vote
        /// per round.
        /// </summary>
        private bool _hasVoted = false;

        public override void Awake()
        {
            base.Awake();

            Instance = this;

            _voteCount.OnChange += OnVoteCountChanged;

            // This is the only place the tick handler is attached, so the timer must exist before
            // this object wakes for the countdown and the server's end of vote to work.
            if(GameLoop_Timer.Instance != null)
                GameLoop_Timer.Instance.OnVoteTimerChangeEvent += OnVoteTimerChanged;

        }

        private void OnDestroy()
        {
            _voteCount.OnChange -= OnVoteCountChanged;

            if (GameLoop_Timer.Instance != null)
            GameLoop_Timer.Instance.OnVoteTimerChangeEvent -= OnVoteTimerChanged;
        }

        private void OnDisable()
        {
            Despawn();
        }



        /// <summary>
        /// The text rounds up, so 3.2 seconds left shows 4, and 0 appears only once time is out;
        /// the server ends the vote once Remaining is zero or less.
        /// </summary>
        private void OnVoteTimerChanged(float timeLeft)
        {
            if (MatchViewVoteManager.Instance.MapVoteState.Value)
            {
                if (IsClientInitialized)
                {
                    _textTimer.text = Mathf.CeilToInt(timeLeft).ToString();
                }

                if (IsServerInitialized)
                {

                    if (GameLoop_Timer.Instance.VoteTimer.Remaining <= 0)
                    {
                        Debug.Log("Finish Voting becouse timer = 0");
                        FinishVoting();
                    }
                }
            }
        }



        /// <summary>
        /// Acts only on the client side of a sync change.
        /// </summary>
        private void OnVoteCountChanged(SyncDictionaryOperation op, MatchMapType key, int value, bool asServer)
        {
            if (!asServer)
            {
                UpdateVoteCountUI();

                // Если у игрока был голос за этот тип, который обнулился - сбрасываем
                if (_currentPlayerVote == key && !_voteCount.ContainsKey(key))
                {
                    _currentPlayerVote = MatchMapType.None;
                    UpdateOutline();
                }
            }
        }


        /// <summary>
        /// Cards whose map has no entry show 0, which matches how zero counts are removed.
        /// </summary>
        private void UpdateVoteCountUI()
        {
            foreach (var voteInfo in _voteInfos)
            {
                if (voteInfo.MatchInfo is MatchMapInfo mapInfo)
                {
                    int count = _voteCount.GetValueOrDefault(mapInfo.Type, 0);
                    voteInfo.SetCount(count);
                }
            }
        }

        /// <summary>
        /// Rebuilds the cards for a round. A non-empty selectedMaps is used whole; otherwise the
        /// first three maps whose modes include currentMatchType are taken in list order. On the
        /// server the tallies are cleared and the timer restarted, so calling it again restarts the
        /// vote.
        /// </summary>
        public void Spawn(MatchType currentMatchType, GameLoopManager.MapList[] matchTypes, MatchMapType[] selectedMaps = null)
        {

            Despawn();

            SetButtonsInteractable(true);
            _hasVoted = false;

            //Пример выбора из массива 
            var pool = selectedMaps != null && selectedMaps.Length > 0
    ? matchTypes.Where(map => selectedMaps.Contains(map.Type)).ToArray()
    : matchTypes.Where(map => map.Modes.Any(mode => mode.MatchTypeInfo == currentMatchType)).Take(MAX_MAP_TO_VOTE).ToArray();

            // A map gets a card only if GeneralFunc's constants hold an entry of the same type;
            // maps left out cannot be voted for, since IsOfferedMap only sees _voteInfos.
            foreach (var map in pool)
            {
                MatchViewVoteInfo matchView = Instantiate(_prefab, _parent).GetComponent<MatchViewVoteInfo>();
                var mapInfo = GeneralFunc.Instance.Const.MatchMaps.Types.FirstOrDefault(m => m.Type == map.Type);
                
                if (mapInfo != null && matchView!= null)
                {
                    matchView.Init(mapInfo);
                    matchView.SetCount(0);
                    matchView.OnClickEvent += OnClickVoteInfo;
                    _voteInfos.Add(matchView);
                }
                else
                {
                    Destroy(matchView?.gameObject);
                }
            }

            _currentPlayerVote = MatchMapType.None;

            if (IsServerInitialized)
            {
                _voteCount.Clear();
                _playerVotes.Clear();
            }

            foreach (var vote in _voteInfos)
            {
                vote.SetCount(0);
                vote.SetOutline(false);
                vote.SetInteractable(true);
            }


            // Clients do not start the timer; they only read its Remaining value below for the
            // first countdown text.
            if (IsServerInitialized)
            {
                Debug.Log("StartVoteTimer");
                GameLoop_Timer.Instance.StartVoteTimer(VOTE_DURATION);
               
            }
            else
            {
                Debug.Log("Timer not start because not server");
            }
            if (_textTimer != null && GameLoop_Timer.Instance != null)
                _textTimer.text = Mathf.CeilToInt(GameLoop_Timer.Instance.VoteTimer.Remaining).ToString();
        }


        private void FinishVoting()
        {
            // Makes a repeated call after the vote has closed do nothing.
            if (!MatchViewVoteManager.Instance.MapVoteState.Value)
                return;

            MatchMapType winningType = DetermineWinner();

            foreach (var vote in _voteInfos)
            {
                vote.SetOutline(false);
                vote.SetInteractable(false);
            }

            Debug.LogWarning("End timer");

            GameLoopManager.Instance.HideVoteMap(winningType);
        }

        /// <summary>
        /// With no votes, a random offered card wins, or None if there are no cards. Ties are
        /// random: with A 2, B 2, C 1, maxVotes is 2, the candidates are A and B, and
        /// Random.Range(0, 2) yields index 0 or 1.
        /// </summary>
        private MatchMapType DetermineWinner()
        {
            if (_voteCount.Count == 0)
            {
                var maps = _voteInfos.Select(v => v.MatchInfo as MatchMapInfo).Where(m => m != null).ToList();
                return maps.Count > 0 ? maps[UnityEngine.Random.Range(0, maps.Count)].Type : MatchMapType.None;
            }

            // Считаем голоса
            int maxVotes = _voteCount.Values.Max();
            var candidates = _voteCount.Where(kvp => kvp.Value == maxVotes).ToList();

            // если больше одного - только тогда шанс org
            return candidates.Count == 1
                ? candidates[0].Key
                : candidates[UnityEngine.Random.Range(0, candidates.Count)].Key;
        }
        
        /// <summary>
        /// Returns whether the click was accepted. Clicks are refused while the vote is closed, for
        /// non-map entries and after this client has voted. An accepted click outlines the card and
        /// locks all buttons locally without waiting for the server.
        /// </summary>
        private bool OnClickVoteInfo(MatchInfo matchInfo)
        {
            if (!MatchViewVoteManager.Instance.MapVoteState.Value || matchInfo is not MatchMapInfo mapInfo)
            {
                return false;
            }

            if (_hasVoted)
            {
                Debug.Log("Already voted");
                return false;
            }

            _currentPlayerVote = mapInfo.Type;
            // The server drops the vote if the connection argument is null or the map has no card
            // there.
            Server_AddVote(mapInfo.Type, Owner);
            _hasVoted = true;
            UpdateOutline();
            SetButtonsInteractable(false);

            return true;
        }

        private void CancelVote()
        {
            if (_currentPlayerVote != MatchMapType.None)
            {
                Server_RemoveVote(_currentPlayerVote);
                _currentPlayerVote = MatchMapType.None;
                UpdateOutline();
            }
            else
            {
                UpdateOutline();
            }
        }
        
        
        private void UpdateOutline()
        {
            foreach (var voteInfo in _voteInfos)
            {
                if (voteInfo.MatchInfo is MatchMapInfo mapInfo)
                {
                    bool isSelected = mapInfo.Type == _currentPlayerVote;
                    voteInfo.SetOutline(isSelected);
                }
            }
        }

        private void SetButtonsInteractable(bool interactable)
        {
            foreach (var voteInfo in _voteInfos)
            {
                voteInfo.SetInteractable(interactable);
            }
        }



        private void StartVoting()
        {
            _hasVoted = false;
            _currentPlayerVote = MatchMapType.None;

            _voteCount.Clear();
            _playerVotes.Clear();

            foreach (var vote in _voteInfos)
            {
                vote.SetCount(0);
                vote.SetOutline(false);
                vote.SetInteractable(true);
            }

            if (IsServerInitialized)
            {
                GameLoop_Timer.Instance.StartVoteTimer(VOTE_DURATION);
            }
            if (_textTimer != null && GameLoop_Timer.Instance != null)
                _textTimer.text = Mathf.CeilToInt(GameLoop_Timer.Instance.VoteTimer.Remaining).ToString();
        }
        
        
        /// <summary>
        /// Callable by any client. A repeat vote first takes the old one off: votes A then B from
        /// one connection leave A one lower (removed at zero) and B one higher, so each connection
        /// counts once.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void Server_AddVote(MatchMapType matchMapType, NetworkConnection connection = null)
        {
            if (connection == null) return;
            if (!IsOfferedMap(matchMapType)) return;

            // Удаляем старый голос если был
            if (_playerVotes.TryGetValue(connection, out var oldVote))
            {
                RemoveVoteFromCount(oldVote);
            }

            // Добавляем новый
            _voteCount[matchMapType] = _voteCount.GetValueOrDefault(matchMapType, 0) + 1;
            _playerVotes[connection] = matchMapType;
        }

        /// <summary>
        /// Acts only when the owner's recorded vote equals the given map, so a mismatched map
        /// leaves the tallies unchanged.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void Server_RemoveVote(MatchMapType matchMapType) 
        {
            if(Owner == null)
            {
                Debug.LogError("Server_RemoveVote: Owner is null");
                return;
            }
            if (!_playerVotes.TryGetValue(Owner, out var recordedVote) || recordedVote != matchMapType)
                return;
            RemoveVoteFromCount(matchMapType);
            _playerVotes.Remove(Owner);
        }

        private bool IsOfferedMap(MatchMapType mapType)
        {
            return _voteInfos.Any(v => v.MatchInfo is MatchMapInfo mapInfo && mapInfo.Type == mapType);
        }

        /// <summary>
        /// At a count of one or less the key is removed instead of decremented; an absent map is
        /// left alone.
        /// </summary>
        private void RemoveVoteFromCount(MatchMapType mapType)
        {
            if (_voteCount.TryGetValue(mapType, out var count))
            {
                if (count <= 1)
                {
                    _voteCount.Remove(mapType);
                }
                else
                {
                    _voteCount[mapType] = count - 1;
                }
            }
        }

        /// <summary>
        /// Each card's click handler is unhooked before the card is destroyed; _hasVoted is left as
        /// it is, and Spawn resets it.
        /// </summary>
        public void Despawn()
        {
            _currentPlayerVote = MatchMapType.None;
            foreach (var voteInfo in _voteInfos)
            {
                voteInfo.OnClickEvent -= OnClickVoteInfo;
                Destroy(voteInfo.gameObject);
            }

            _voteInfos.Clear();
        }
    }
}
