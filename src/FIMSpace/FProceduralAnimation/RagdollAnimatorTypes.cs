/*
 * Shared enums and interfaces for a ragdoll animator. They cover chain categories, dismemberment
 * modes, joint axes, limb chain kinds, get-up directions, the two ragdoll logic modes, and hooks
 * for owners and collision receivers.
 */
using UnityEngine;

namespace FIMSpace.FProceduralAnimation
{
    public enum EBoneChainCategory
    {
        Setup,
        Colliders,
        Physics,
    }

    public enum EDismemberType
    {
        AnimatedDismembered,
        Disconnect,
        CustomHandling,
    }

    public enum EJointAxis
    {
        X,
        Y,
        Z,
        Custom,
    }

    /// <summary>
    /// Every value is a distinct power of two, so values can be combined bitwise; Unknown = 128
    /// sits above all named limbs.
    /// </summary>
    public enum ERagdollChainType
    {
        Unknown = 128,
        Core = 2,
        LeftArm = 4,
        RightArm = 8,
        LeftLeg = 16,
        RightLeg = 32,
        OtherLimb = 64,
    }

    public enum ERagdollGetUpType
    {
        None,
        FromBack,
        FromFacedown,
        FromLeftSide,
        FromRightSide,
    }

    public enum ERagdollLogic
    {
        [Tooltip("Main Ragdoll Animator purpose, using all features for active and animated ragdoll")]
        ActiveRagdoll,
        [Tooltip("Very limited features, no animation matching, just letting unity physics control over character ragdoll source bones. DISABLE mecanim animator to let character fall on the ground.")]
        JustBoneComponents,
    }

    /// <summary>
    /// Gives access to the RagdollHandler that an implementing component holds.
    /// </summary>
    public interface IRagdollAnimator2HandlerOwner
    {
        RagdollHandler GetRagdollHandler { get; }
    }

    /// <summary>
    /// Called on collision enter with the bone handler that was hit and the Unity Collision.
    /// </summary>
    public interface IRagdollAnimator2Receiver
    {
        void RagdollAnimator2_OnCollisionEnterEvent(RA2BoneCollisionHandler hitted, Collision mainCollision);
    }
}
