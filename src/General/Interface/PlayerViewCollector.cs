/*
 * Fills a small player portrait with the connection, character index and team. Set shows the hero
 * icon only for the local player's team and EnemyIcon otherwise, resets the tint to ColorAlive and
 * colors the background by team. SetIndexCharacter always shows the hero icon. ChangeColorPreview
 * retints the portrait until the next Set or SetIndexCharacter.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class PlayerViewCollector : MonoBehaviour
    {
        [SerializeField] private Image _imagePreview;
        [SerializeField] private Image _imageBackground;
        public NetworkConnection Connection { get; private set; }
        public int IndexCharacter { get; private set; }
        public TeamType TeamType { get; private set; }

        public void Set(NetworkConnection connection, int indexCharacter, TeamType teamType)
        {
            Connection = connection;
            IndexCharacter = indexCharacter;
            TeamType = teamType;
            
            Sprite spritePreview = null;

            // The team is compared with the local player's team to decide whether the hero is
            // revealed.
            if (teamType == InterfaceManager.Instance.Character.Info.TeamType)
            {
                spritePreview = GeneralFunc.Instance.Hero.Configs[IndexCharacter].IconFullEnable;
            }
            else
            {
                spritePreview = GeneralFunc.Instance.Const.EnemyIcon;
            }

            // Resetting the tint removes any color left by an earlier ChangeColorPreview.
            _imagePreview.color = GeneralFunc.Instance.Const.ColorAlive;
            _imageBackground.color = teamType == TeamType.Blue
                ? GeneralFunc.Instance.Const.ColorBlueTeam
                : GeneralFunc.Instance.Const.ColorRedTeam;
            _imagePreview.sprite = spritePreview;
        }

        public void SetIndexCharacter(int index)
        {
            IndexCharacter = index;
            // The hero icon is shown here without any team check.
            _imagePreview.sprite = GeneralFunc.Instance.Hero.Configs[index].IconFullEnable;
            _imagePreview.color = GeneralFunc.Instance.Const.ColorAlive;
        }

        public void ChangeColorPreview(Color color)
        {
            _imagePreview.color = color;
        }
    }
}
