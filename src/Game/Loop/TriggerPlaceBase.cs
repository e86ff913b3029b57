/*
 * Tags a scene object with an Inspector-set team, exposed read-only.
 */
using General;
using UnityEngine;

namespace Game.Loop
{
    public class TriggerPlaceBase : MonoBehaviour
    {
        public TeamType TeamType => _teamType;
        [SerializeField] private TeamType _teamType;
    }
}
