/*
 * Attaches an inspector-editable TeamType value to a spawn point object.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    public General.TeamType TeamType;
}
