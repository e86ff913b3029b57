/*
 * Serializable description of a match: its name, player cap, password, hash, chosen mode and map.
 */
using UnityEngine;
[System.Serializable]
public class Match
{
    public string Name;
    public int MaxPlayers;
    public string Password;
    public string Hash;

    public MatchTypeInfo Type = new MatchTypeInfo();
    public MatchMapInfo Map = new MatchMapInfo();
}
