/*
 * Serializable record of a player's name, character index, level and score; the three-argument
 * constructor leaves Score at zero.
 */
using Game.Weapons.Shooting;
using System;

namespace Game.Loop
{
    [Serializable]
    public class GamePlayerData
    {
        public string Name;
        public int IndexCharacter;
        public int Level;
        public int Score;

        public GamePlayerData() { }
        public GamePlayerData(string name, int indexCharacter, int level)
        {
            Name = name;
            IndexCharacter = indexCharacter;
            Level = level;
        }
    }
}
