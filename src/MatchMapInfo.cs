/*
 * Map option entry adding a read-only MatchMapType to the shared name and icon.
 */
using UnityEngine;

[System.Serializable]
public class MatchMapInfo : MatchInfo
{
    public MatchMapType Type
    {
        get => _type;
    }
    [SerializeField]
    private MatchMapType _type;
}
