using UnityEngine;

namespace Game.Loop
{
    /// <summary>
    /// Base for capture-point modes. Ending the game also marks it ended and stops ticking.
    /// </summary>
    public abstract class GenericCapturePointMode : GenericRoundMode
    {
        [SerializeField] protected float _timeToEnd = 60f;
        
        protected bool _canTick;

        protected override void OnEndGame()
        {
            base.OnEndGame();
            _gameEnded = true;
            _canTick = false;
        }
    }
}
