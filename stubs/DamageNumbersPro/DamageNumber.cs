// Stand-in for DamageNumbersPro: a number prefab whose copies show a number at a point for a while.
using UnityEngine;

namespace DamageNumbersPro
{
    public class DamageNumber : MonoBehaviour
    {
        public float lifetime = 2f;
        public float number;

        public DamageNumber Spawn(Vector3 position, float number)
        {
            DamageNumber copy = Instantiate(this, position, Quaternion.identity);
            copy.number = number;
            Debug.Log($"[DamageNumber] {number} at {position}");
            Destroy(copy.gameObject, lifetime);
            return copy;
        }
    }
}
