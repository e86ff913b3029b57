/*
 * Opens and closes the map vote on the server and its observers. On the server, Show draws up to
 * three maps that support the current match type and stores their types in VoteMaps. It then has
 * each observer and the server itself build the cards, and opens MapVoteState after 0.2 seconds;
 * until then the collector ignores timer ticks and clicks. Hide closes the state and tears the
 * cards down on the server and observers. A client that joins mid-vote rebuilds the cards from the
 * synced VoteMaps.
 */
using FishNet.CodeGenerating;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Game.Loop;
using MasterServerToolkit.Networking;
using System.Linq;
using UnityEngine;
namespace General.Interface
{
    public class MatchViewVoteManager : NetworkBehaviour
    {
        public static MatchViewVoteManager Instance;

        [AllowMutableSyncType]
        public SyncVar<bool> MapVoteState = new(false);

        /// <summary>
        /// The maps the server offers in the open vote, so a client that joins during it builds
        /// the same cards.
        /// </summary>
        [AllowMutableSyncType]
        public SyncVar<MatchMapType[]> VoteMaps = new(null);

        [SerializeField] private Canvas _canvas;

        /// <summary>
        /// True while this instance shows the cards; stops OnStartClient from building them a
        /// second time.
        /// </summary>
        private bool _localVote = false;

        /// <summary>
        /// Covers a client that joins while a vote is open and missed the observers call.
        /// </summary>
        public override void OnStartClient()
        {
            if (!_localVote && MapVoteState.Value)
            {
                Handle_ShowVoteMap(MapVoteState.Value, VoteMaps.Value);

                if(InterfaceManager.Instance != null)
                {
                    InterfaceManager.Instance.ChoseTeam.Disable();
                }
            }
        }

        public override void Awake()
        {
            base.Awake();

            Instance = this;

            // The canvas stays hidden until a vote is shown.
            _canvas.enabled = false;
        }

        [Server]
        public void Show()
        {
            var loopManager = GameLoopManager.Instance;
            var currentMatchType = loopManager.GetMatchType();

            var mapList = loopManager.GetMapList();
            var mapInfo = loopManager.GetCurrentMapInfo();
            var mapToVote = mapList
                .Where(map => map.Modes.Any(mode => mode.MatchTypeInfo == currentMatchType))
                .ToArray();

            // Random sort keys shuffle the list, so the three picks are a random subset; fewer
            // than three matching maps give fewer cards.
            var selectedMaps = mapToVote
                .OrderBy(x => Random.Range(0f, 1f))
                .Take(3)
                .ToArray();

            var selectedTypes = selectedMaps.Select(map => map.Type).ToArray();
            VoteMaps.Value = selectedTypes;

            Observer_ShowVoteMap(true, selectedTypes);
            Handle_ShowVoteMap(true, selectedTypes);

            MstTimer.WaitForSeconds(0.2f, () =>
            {
                MapVoteState.Value = true;
            });
        }


        [Server]
        public void Hide()
        {
            // Closing the state first makes any later timer tick or click a no-op.
            MapVoteState.Value = false;
                Observer_ShowVoteMap(false);
            // The observers call does not run on the server, so it drops its own cards here, as Show
            // builds them.
            Handle_ShowVoteMap(false);
        }

        [ObserversRpc]
        private void Observer_ShowVoteMap(bool enable, MatchMapType[] selectedMaps = null)
        {
            Handle_ShowVoteMap(enable,selectedMaps);
        }

        /// <summary>
        /// Shared by the server and clients. Showing spawns the collector's cards from
        /// selectedMaps, and on a client also frees the cursor and hides the team and character
        /// panels; hiding removes the cards.
        /// </summary>
        private void Handle_ShowVoteMap(bool enable,MatchMapType[] selectedMaps=null)
        {
            var gameLoopManager = GameLoopManager.Instance;

            _canvas.enabled = enable;
            _localVote = enable;
            if (enable)
            {
                MatchViewVoteCollector.Instance.Spawn(gameLoopManager.GetMatchType(), gameLoopManager.GetMapList(),selectedMaps);

                if (IsClientInitialized)
                {
                    CursorHandler.Enable();

                    if (InterfaceManager.Instance != null)
                    {
                        InterfaceManager.Instance.ChoseTeam.Disable();
                        InterfaceManager.Instance.Character.Disable();
                    }
                    else
                    {
                        Debug.LogError("InterfaceManager.Instance is null");
                    }


                }

                
            }
            else
            {
                MatchViewVoteCollector.Instance.Despawn();
             
                // The cursor is locked again on a client only, as show frees it; a server has no
                // interface.
                if (IsClientInitialized)
                    CursorHandler.Disable();
            }
        }
    }
}
