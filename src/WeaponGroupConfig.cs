/*
 * Asset listing weapon entries. Each entry pairs a Weapon with its sprite and its position and
 * rotation offsets, all exposed read-only.
 */
using Game.Weapons;
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponGroupConfig", menuName = "Weapon/WeaponGroupConfig")]
public class WeaponGroupConfig : ScriptableObject
{
    [System.Serializable]
    public class WeaponList
    {
        [SerializeField] private Weapon _weapon;
        [SerializeField] private Sprite _sprite;
        [SerializeField] private Vector3 _offsetPosition;
        [SerializeField] private Vector3 _offsetRotation;

        public Weapon Weapon => _weapon;
        public Vector3 OffsetPosition => _offsetPosition;
        public Vector3 OffsetRotation => _offsetRotation;
        public Sprite Sprite => _sprite;

    }

    [SerializeField] private WeaponList[] _weapons;

    /// <summary>
    /// Returns the serialized array itself, not a copy, so changes made through it affect the
    /// asset.
    /// </summary>
    public WeaponList[] Weapons => _weapons;
}
