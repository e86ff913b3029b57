/*
 * Asset holding a serialized list of MatchMapInfo entries; Types returns that same list, not a
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MatchMapInfos", menuName = "Constants/New Match Map")]
public class MatchMapInfos : ScriptableObject
{
    [SerializeField]
    private List<MatchMapInfo> _matchMaps;

    public List<MatchMapInfo> Types => _matchMaps;
}
