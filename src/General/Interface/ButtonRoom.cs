/*
 * Represents one room-list entry: it shows the room's name, its occupancy as text and a fill bar,
 * and raises OnClickEvent with itself when the button is pressed. Init sets the capacity before
 * the first count update, and each Init call adds one more click listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace General.Interface
{
    public class ButtonRoom : MonoBehaviour
    {
        [SerializeField] private Text _textNameRoom;
        [SerializeField] private Text _textCountPlayer;
        [SerializeField] private Image _imageBar;
        [SerializeField] private Button _button;
        
        private int _maxCountPlayer = 16;

        public string NameRoom { get; private set; }
        public event Action<ButtonRoom> OnClickEvent;

        public void Init(string nameRoom, int currentCountPlayer, int maxCountPlayer)
        {
            this.NameRoom = nameRoom;
            this._maxCountPlayer = maxCountPlayer;
            UpdatePlayerCount(currentCountPlayer);
            
            _textNameRoom.text = this.NameRoom;
            
            _button.onClick.AddListener(() =>
            {
                OnClickEvent?.Invoke(this);
            });
        }
        
        public void UpdatePlayerCount(int currentCountPlayer)
        {
            Debug.Log($"UpdatePlayerCount: {currentCountPlayer}/{_maxCountPlayer}");
            _textCountPlayer.text = $"{currentCountPlayer}/{_maxCountPlayer}";
            // Fill is the occupied fraction; for example, 4 of 16 gives 0.25. The float cast stops
            // integer division from truncating this to 0.
            _imageBar.fillAmount = (float)currentCountPlayer / _maxCountPlayer;
        }
    }
}
