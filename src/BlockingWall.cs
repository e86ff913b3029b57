/*
 * Attaches an inspector-editable TeamType value to a wall object.
 */
using UnityEngine;

public class BlockingWall : MonoBehaviour
{
    public General.TeamType TeamType;
}
