/*
 * The first instance keeps its game object alive across scene loads, and any later duplicate
 * destroys its own whole game object in Awake, so only one copy persists.
 */
using UnityEngine;

namespace General
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        public static DontDestroyOnLoad Instance;

        private void Awake()
        {
            if(Instance!=null && Instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            else
            {
                Instance = this;
                DontDestroyOnLoad(this.gameObject);
            }
        }
    }
}
