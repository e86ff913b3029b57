// Stand-in for FIMSpace Ragdoll Animator 2 (FIMSpace.FProceduralAnimation): the fall and stand state of the bones' rigidbodies, and impacts on them.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace FIMSpace.FProceduralAnimation
{
    public class RagdollAnimator2 : MonoBehaviour
    {
        [NonSerialized] RagdollHandler _handler;
        public RagdollHandler Handler => _handler ??= new RagdollHandler(this);
    }

    public class RA2BoneCollisionHandler : MonoBehaviour { }

    public class RagdollHandler
    {
        public enum EAnimatingMode { Standing, Falling }

        readonly RagdollAnimator2 _owner;
        // The falling bones with the pose they return to when standing up.
        (Rigidbody body, Vector3 position, Quaternion rotation)[] _bones = Array.Empty<(Rigidbody, Vector3, Quaternion)>();

        public RagdollHandler(RagdollAnimator2 owner) => _owner = owner;

        public EAnimatingMode AnimatingMode { get; private set; }

        /// <summary>Falling hands the bones (the rigidbodies below the animator's object) to physics; standing puts them back in their pose.</summary>
        public void User_SwitchFallState(EAnimatingMode mode)
        {
            if (mode == AnimatingMode) return;
            AnimatingMode = mode;
            if (mode == EAnimatingMode.Falling)
                _bones = _owner.GetComponentsInChildren<Rigidbody>().Where(rb => rb.gameObject != _owner.gameObject)
                    .Select(rb => (rb, rb.transform.localPosition, rb.transform.localRotation)).ToArray();
            foreach (var (body, position, rotation) in _bones)
            {
                body.isKinematic = mode == EAnimatingMode.Standing;
                body.velocity = Vector3.zero;
                if (mode == EAnimatingMode.Standing) body.transform.SetLocalPositionAndRotation(position, rotation);
            }
        }

        /// <summary>Adds the impact to every falling bone each step for the duration (once for impulses), after the delay.</summary>
        public void User_AddAllBonesImpact(Vector3 impact, float duration, ForceMode mode, float delay)
            => _owner.StartCoroutine(Impact(impact, duration, mode, delay));

        IEnumerator Impact(Vector3 impact, float duration, ForceMode mode, float delay)
        {
            if (delay > 0f) yield return new WaitForSeconds(delay);
            bool once = mode == ForceMode.Impulse || mode == ForceMode.VelocityChange;
            int steps = once ? 1 : Mathf.Max(1, Mathf.RoundToInt(duration / Time.fixedDeltaTime));
            for (int i = 0; i < steps; i++)
            {
                if (i > 0) yield return null;
                foreach (var bone in _bones) bone.body.AddForce(impact, mode);
            }
        }
    }
}
