/*
 * Plays the Animator state named in _AnimationName, looking up the Animator on every call.
 */
using UnityEngine;

namespace LorvoTo
{
    public class Character_Controller : MonoBehaviour
    {
        [HideInInspector]
        public string _AnimationName;

        public void SetAnimation()
        {
            GetComponent<Animator>().Play(_AnimationName);
        }
    }
}
