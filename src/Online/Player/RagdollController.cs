/*
 * Switches a Ragdoll Animator between falling and standing, pushing every bone along a given
 * direction when the fall starts.
 */
using FIMSpace.FProceduralAnimation;
using UnityEngine;

namespace Online.Player
{
    public class RagdollController : MonoBehaviour
    {
        [SerializeField] private RagdollAnimator2 _ragdollAnimator;
        /// <summary>
        /// Multiplies impactDirection, so a direction of (0,0,1) gives an impact of (0,0,10) on
        /// every bone; a longer direction vector scales it further.
        /// </summary>
        [SerializeField] private float _fallImpactPower = 10f;  
        [SerializeField] private float _fallImpactDuration = 0.5f;

        /// <summary>
        /// Falls back to a RagdollAnimator2 on the same object when none is assigned; both public
        /// methods do nothing if it is still missing.
        /// </summary>
        private void Awake()
        {
            if (_ragdollAnimator == null)
            {
                _ragdollAnimator = GetComponent<RagdollAnimator2>();
            }
        }
            public void EnableRagdoll(Vector3 impactDirection)
            {
                if (_ragdollAnimator == null) return;

                var handler = _ragdollAnimator.Handler;

                // Enters the falling state first, then applies the impact to all bones for
                // _fallImpactDuration as an acceleration.
                handler.User_SwitchFallState(RagdollHandler.EAnimatingMode.Falling);

                handler.User_AddAllBonesImpact(impactDirection * _fallImpactPower, _fallImpactDuration, ForceMode.Acceleration, 0);
            }

        public void DisableRagdoll()
        {
            if (_ragdollAnimator == null) return;

            var handler = _ragdollAnimator.Handler;

            handler.User_SwitchFallState(RagdollHandler.EAnimatingMode.Standing);
        }
    }
}
