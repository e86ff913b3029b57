/*
 * Moves the left and right arm IK target points under new parents, or back under the root bone
 * when a parent is null, and zeroes their local pose.
 */
using System;
using UnityEngine;

namespace Game.Enemy
{
    [Serializable]
    public class ArmIKHelper
    {
        [SerializeField] private Transform _pointLeftArm;
        [SerializeField] private Transform _pointRightArm;
        [SerializeField] private Transform _rootBone;

        public void SetNew(Transform newParentLeft, Transform newParentRight)
        {
            Set(_pointLeftArm, newParentLeft);
            Set(_pointRightArm, newParentRight);
        }

        private void Set(Transform point, Transform newParent)
        {
            point.SetParent(newParent);
            // A null parent sends the point back under the root bone.
            if (newParent == null)
            {
                point.SetParent(_rootBone);
            }

            point.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
    }
}
