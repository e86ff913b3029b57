/*
 * Asset holding a serialized list of MatchTypeInfo entries; Types returns that same list, not a
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MatchTypeInfos", menuName = "Constants/New Match Type")]
public class MatchTypeInfos : ScriptableObject
{
    [SerializeField]
    private List<MatchTypeInfo> _matchTypes;

    public List<MatchTypeInfo> Types => _matchTypes;
}
