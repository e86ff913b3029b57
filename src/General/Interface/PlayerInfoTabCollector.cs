/*
 * Fills one player row in the score tab with level, rank icon, name, score, team background and
 * hero icon. A hero portrait is shown only for players on the local player's team, which is read
 * from InterfaceManager.Instance.Character.Info.TeamType, and other players get EnemyIcon.
 * Connection, IndexCharacter and Score are kept so the list can find a row and update it through
 * SetScore, SetIndexCharacter or SetTeam.
 */
using FishNet.Connection;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class PlayerInfoTabCollector : MonoBehaviour
    {
        [SerializeField] private Text _textLevel;
        [SerializeField] private Image _imageLevel;
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textScore;
        [SerializeField] private Image _imageHeroBackground;
        [SerializeField] private Image _imageHero;

        private NetworkConnection _connection;
        public NetworkConnection Connection => _connection;
        public int IndexCharacter { get; private set; }
        public int Score { get; private set; }

        public void Set(NetworkConnection connection, int level, string name, TeamType teamType, int indexCharacter,
            int score)
        {
            SetScore(score);
            _connection = connection;
            _textLevel.text = level.ToString();
            _textName.text = name;
            IndexCharacter = indexCharacter;
            
            // Level 1 maps to index 0, and levels of 0 or below also map to 0. With 5 rank icons,
            // level 9 clamps to index 4, the last icon.
            int rankIndex = Mathf.Clamp(level - 1, 0, InterfaceManager.Instance.PlayerRank.RankIcons.Length - 1);
            if (rankIndex < InterfaceManager.Instance.PlayerRank.RankIcons.Length)
            {
                _imageLevel.sprite = InterfaceManager.Instance.PlayerRank.RankIcons[rankIndex];
            }
            else
            {
                rankIndex = InterfaceManager.Instance.PlayerRank.RankIcons.Length - 1;
                _imageLevel.sprite = InterfaceManager.Instance.PlayerRank.RankIcons[rankIndex];
            }

            // Any team other than Blue gets the red team color.
            _imageHeroBackground.color = teamType == TeamType.Blue
                ? GeneralFunc.Instance.Const.ColorBlueTeam
                : GeneralFunc.Instance.Const.ColorRedTeam;

            // For same-team players, indexCharacter must be a valid index into Hero.Configs.
            _imageHero.sprite = teamType == InterfaceManager.Instance.Character.Info.TeamType
                ? GeneralFunc.Instance.Hero.Configs[indexCharacter].IconFullEnable
                : GeneralFunc.Instance.Const.EnemyIcon;
        }

        public void SetScore(int score)
        {
            Score = score;
            _textScore.text = score.ToString();
        }

        public void SetIndexCharacter(int index)
        {
            // Unlike SetTeam, this always shows the hero icon whatever the team.
            IndexCharacter = index;
            _imageHero.sprite = GeneralFunc.Instance.Hero.Configs[index].IconFullEnable;
        }

        public void SetTeam(TeamType teamType)
        {
            // The hero icon here comes from the stored IndexCharacter.
            _imageHero.sprite = teamType == InterfaceManager.Instance.Character.Info.TeamType
                ? GeneralFunc.Instance.Hero.Configs[IndexCharacter].IconFullEnable
                : GeneralFunc.Instance.Const.EnemyIcon;
            // As in Set, any non-Blue team gets the red background.
            _imageHeroBackground.color = teamType == TeamType.Blue
                ? GeneralFunc.Instance.Const.ColorBlueTeam
                : GeneralFunc.Instance.Const.ColorRedTeam;
        }
    }
}
