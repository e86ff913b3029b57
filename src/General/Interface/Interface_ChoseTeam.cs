/*
 * Lets the player pick Blue or Red. While shown, it refreshes both teams' player counts every half
 * second from GameDataManager and locks the fuller team's button once that team leads by the
 * configured margin. A pick writes the team into the character screen's Info and opens that
 * screen. A player already in play who picks the other team also sends a change request to the
 * server, while picking the current team just closes this screen. Hover events reorder the two
 * buttons so the hovered one draws on top.
 */
using System.Collections.Generic;
using DG.Tweening;
using FishNet;
using Game.Loop;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class Interface_ChoseTeam : Interface_Base
    {
        /// <summary>
        /// The lead needed to lock a team. With 2, Blue at 5 against Red at 3 leaves only Red
        /// selectable, while 4 against 3 leaves both open.
        /// </summary>
        [SerializeField] private int _differenctPlayersToBlockTeam = 2;

        [SerializeField] private ButtonTeam _buttonTeam;
        [SerializeField] private Text _textCountPlayersLeft;
        [SerializeField] private Text _textCountPlayersLeftName;
        [SerializeField] private Text _textCountPlayersRight;
        [SerializeField] private Text _textCountPlayersRightName;
        
        private void OnEnable()
        {
            _buttonTeam.Blue.onClick.AddListener(OnBlueClick);
            // Each button must carry an IHoverScaleEffect component, and OnDisable removes these
            // same handlers.
            _buttonTeam.Blue.GetComponent<IHoverScaleEffect>().OnPointerEnterEvent += OnBlueEnter;
            _buttonTeam.Blue.GetComponent<IHoverScaleEffect>().OnPointerExitEvent += OnBlueExit;
            _buttonTeam.Red.onClick.AddListener(OnRedClick);
            _buttonTeam.Red.GetComponent<IHoverScaleEffect>().OnPointerEnterEvent += OnRedEnter;
            _buttonTeam.Red.GetComponent<IHoverScaleEffect>().OnPointerExitEvent += OnRedExit;
        }

        private void OnDisable()
        {
            _buttonTeam.Blue.onClick.RemoveListener(OnBlueClick);
            _buttonTeam.Blue.GetComponent<IHoverScaleEffect>().OnPointerEnterEvent -= OnBlueEnter;
            _buttonTeam.Blue.GetComponent<IHoverScaleEffect>().OnPointerExitEvent -= OnBlueExit;
            _buttonTeam.Red.onClick.RemoveListener(OnRedClick);
            _buttonTeam.Red.GetComponent<IHoverScaleEffect>().OnPointerEnterEvent -= OnRedEnter;
            _buttonTeam.Red.GetComponent<IHoverScaleEffect>().OnPointerExitEvent -= OnRedExit;
        }

        public override void Enable()
        {
            base.Enable();
            UpdatePlayerCounts();
            // Counts are set at once, then refreshed every 0.5 s until Disable cancels the repeat.
            InvokeRepeating(nameof(UpdatePlayerCounts), 0f, 0.5f);
            CursorHandler.Enable();
        }
        
        public override void Disable()
        {
            base.Disable();
            CancelInvoke(nameof(UpdatePlayerCounts));
        }

        private void UpdatePlayerCounts()
        {
            if (GameDataManager.Instance == null)
            {
                Debug.LogWarning("GameDataManager.Instance is null");
                return;
            }

            var  generalFunc = GeneralFunc.Instance;

            if (generalFunc == null)
            {
                Debug.LogWarning("GeneralFunc.Instance is null");
                return;
            }
            
            // The dictionary must contain Blue and Red keys, or the indexer throws. Blue fills the
            // left texts and Red the right.
            Dictionary<TeamType, int> counts = GameDataManager.Instance.GetAllTeamCounts();

            int leftCount = counts[TeamType.Blue];
            int rightCount =  counts[TeamType.Red];
            
            _textCountPlayersLeft.text = leftCount.ToString();
            _textCountPlayersRight.text = rightCount.ToString();
            
            _textCountPlayersLeftName.text = generalFunc.GetAddable(leftCount);
            _textCountPlayersRightName.text = generalFunc.GetAddable(rightCount);

            // The returned team is the one that stays selectable; None means neither button is
            // locked.
            TeamType currentTeam = UpdateOpportunityChoseTeam(leftCount, rightCount);
            
            switch (currentTeam)
            {
                case TeamType.Blue:
                    _buttonTeam.Blue.interactable = true;
                    _buttonTeam.Red.interactable = false;
                    break;
                case TeamType.Red:
                    _buttonTeam.Blue.interactable = false;
                    _buttonTeam.Red.interactable = true;
                    break;
                case TeamType.None:
                    _buttonTeam.Blue.interactable = true;
                    _buttonTeam.Red.interactable = true;
                    break;
            }
        }

        private void OnBlueClick()
        {
            // Before the first spawn the current team counts as None, so the pick goes on to the
            // hero screen and no change request is sent.
            TeamType currentTeam = IsInPlay() ? InterfaceManager.Instance.Character.Info.TeamType : TeamType.None;

            switch (currentTeam)
            {
                // Choosing the team the player is already on only closes this screen and hides the
                // cursor.
                case TeamType.Blue:
                    Disable();
                    CursorHandler.Disable();
                    return;
            }
            
            InterfaceManager.Instance.Character.Info.TeamType = TeamType.Blue;
            
            // The character screen opens before the server request, so the new team is already in
            // Info by then.
            OnClickToButton();

            // Если игрок уже был на команде и меняет на другую, отправляем запрос на сервер
            if (GameDataManager.Instance != null && currentTeam != TeamType.None)
            {
                GameDataManager.Instance.RequestTeamChange(TeamType.Blue);
            }
        }

        private void OnRedClick()
        {
            // Mirrors OnBlueClick with the colours swapped.
            TeamType currentTeam = IsInPlay() ? InterfaceManager.Instance.Character.Info.TeamType : TeamType.None;

            switch (currentTeam)
            {
                case TeamType.Red:
                    Disable();
                    CursorHandler.Disable();
                    return;
            }
            
            InterfaceManager.Instance.Character.Info.TeamType = TeamType.Red;
            
            OnClickToButton();

            // Если игрок уже был на команде и меняет на другую, отправляем запрос на сервер
            if (GameDataManager.Instance != null && currentTeam != TeamType.None)
            {
                GameDataManager.Instance.RequestTeamChange(TeamType.Red);
            }
        }
        
        /// <summary>
        /// The server holds this client's player data from its first spawn on; before that a pick goes on to the
        /// hero screen as the first one did.
        /// </summary>
        private static bool IsInPlay() => GameDataManager.Instance != null
            && GameDataManager.Instance.GetPlayerData(InstanceFinder.ClientManager.Connection) != null;

        private void OnClickToButton()
        {
            Disable();
            InterfaceManager.Instance.Character.Enable();
        }

        /// <summary>
        /// Returns the team that trails by at least the margin. When neither difference reaches the
        /// margin, it returns None.
        /// </summary>
        private TeamType UpdateOpportunityChoseTeam(int countBlue, int countRed)
        {
            int differenceBlueRed = countBlue - countRed;
            int differenceRedBlue = countRed - countBlue;
            
            if (differenceBlueRed >= _differenctPlayersToBlockTeam)
            {
                return TeamType.Red;
            }

            if (differenceRedBlue >= _differenctPlayersToBlockTeam)
            {
                return TeamType.Blue;
            }
            return TeamType.None;
        }

        private void OnBlueEnter()
        {
            // The last sibling draws on top, so the hovered button overlaps the other; on exit it
            // goes back to index 0, beneath.
            _buttonTeam.Blue.transform.SetAsLastSibling();
        }
        
        private void OnRedEnter()
        {
            _buttonTeam.Red.transform.SetAsLastSibling();
        }
        
        private void OnBlueExit()
        {
            _buttonTeam.Blue.transform.SetSiblingIndex(0);
        }
        
        private void OnRedExit()
        {
            _buttonTeam.Red.transform.SetSiblingIndex(0);
        }
        
        /// <summary>
        /// Inspector pair of team buttons, exposed read-only.
        /// </summary>
        [System.Serializable]
        private class ButtonTeam
        {
            [SerializeField] private Button _blue;
            [SerializeField] private Button _red;

            public Button Blue => _blue;
            public Button Red => _red;
        }
    }
}
