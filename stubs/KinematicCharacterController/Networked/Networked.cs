// Stand-in for Kinematic Character Controller, networked (KinematicCharacterControllerNetworked): the same motor, character
// and movers; a character is moved only on its owner's peer (the network stand-in sends the owner's transform to the others).
using System;
using FishNet.Object;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using UnityEngine;

namespace KinematicCharacterControllerNetworked
{
    public interface IMoverController : KinematicCharacterController.IMoverController { }

    /// <summary>Moves on every peer alike, from its controller.</summary>
    public class PhysicsMoverNetworked : PhysicsMover { }

    /// <summary>Marks a networked character (its root).</summary>
    public class KinematicCharacterSystemNetworked : MonoBehaviour { }

    public class ExampleCharacterControllerNetworked : ExampleCharacterController { }

    public class KinematicCharacterMotorNetworked : KinematicCharacterMotor
    {
        [NonSerialized] NetworkObject _networkObject;

        internal override bool Simulated
        {
            get
            {
                if (!_networkObject) _networkObject = GetComponentInParent<NetworkObject>();
                return _networkObject && _networkObject.IsOwner;
            }
        }
    }
}
