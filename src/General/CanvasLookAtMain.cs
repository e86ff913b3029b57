/*
 * Keeps a canvas turned toward the main camera. Start caches Camera.main and starts two
 * coroutines: one looks the camera up again every 0.05 s while the cached reference is null, and
 * the other re-aims the canvas at the camera's position on the same interval.
 */
using System.Collections;
using UnityEngine;

namespace General
{
    public class CanvasLookAtMain : MonoBehaviour
    {
        [SerializeField] private Canvas _canvas;
        private Camera Camera;
        private WaitForSeconds _timeWait = new WaitForSeconds(0.05f);

        private IEnumerator LookAt()
        {
            while (true)
            {
                // The loop pauses here until Start or Init has found a camera, so the LookAt below
                // never runs without one.
                yield return new WaitUntil(() => Camera != null);
                _canvas.transform.LookAt(Camera.transform.position);
                yield return _timeWait;
            }
        }

        private IEnumerator Init()
        {
            while (true)
            {
                if (Camera == null)
                {
                    Camera = Camera.main;
                }

                yield return _timeWait;
            }
        }

        private void Start()
        {
            Camera = Camera.main;
            StartCoroutine(Init());
            StartCoroutine(LookAt());
        }
    }
}
