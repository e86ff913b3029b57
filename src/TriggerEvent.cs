/*
 * Makes this object a kinematic trigger that reports team-layer colliders entering and leaving.
 * Awake forces the Rigidbody to be kinematic and the Collider into trigger mode. An enter event
 * fires only for colliders on the first- or second-team raycast layers, and only once per
 * collider, while an exit event fires only for colliders that were tracked on entry.
 */
using System;
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class TriggerEvent : NetworkBehaviour
{
    public event Action<Collider[]> OnTriggerEnterEvent;
    public event Action<Collider> OnTriggerExitEvent;

    private HashSet<Collider> _currentColliders = new HashSet<Collider>();
    public override void Awake()
    {
        base.Awake();
        SetupRigidbody();
    }

    private void SetupRigidbody()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.isKinematic = true;
        Collider collider = GetComponent<Collider>();
        if (collider != null)
        {
            collider.isTrigger = true;
        }
    }

    /// <summary>
    /// Unity's equality makes destroyed colliders compare equal to null, so this drops entries
    /// whose objects were destroyed while still tracked.
    /// </summary>
    public void CleanupDestroyedObjects()
    {
        _currentColliders.RemoveWhere(collider => collider == null);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other != null)
        {
            int firstAndSecondTeamLayerMask = (int)General.GeneralFunc.Instance.Const.LayerRaycastFirstTeam | (int)General.GeneralFunc.Instance.Const.LayerRaycastSecondTeam;

            // Example: an object on layer 8 gives 256 here, and it passes when bit 8 is set in
            // either team mask.
            var currLayerMask = 1 << other.gameObject.layer;

            if ((currLayerMask & firstAndSecondTeamLayerMask) != 0)
            {
                if (!_currentColliders.Contains(other))
                {
                    _currentColliders.Add(other);
                    OnTriggerEnterEvent?.Invoke(new Collider[1] { other });
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other != null)
        {
            if (_currentColliders.Contains(other))
            {
                _currentColliders.Remove(other);
                OnTriggerExitEvent?.Invoke(other);
            }
        }
    }

    /// <summary>
    /// Clearing here means any collider still inside gets no exit event for this stay.
    /// </summary>
    private void OnDisable()
    {
        _currentColliders.Clear();
    }
}
