/*
 * Acts as a single pool that reuses inactive copies of a prefab instead of instantiating new ones.
 * Get matches pooled objects to the requested prefab by Unity's "(Clone)" name suffix; it
 * reactivates and places a match, or instantiates and records a new copy unless the optional cap
 * has been reached. The Return overloads only deactivate objects, which makes them available to
 * Get again. When the pool is disabled, every pooled object is destroyed and forgotten.
 */
using System;
using System.Collections.Generic;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace General
{
    public class ObjectPool : MonoBehaviour
    {
        /// <summary>
        /// The inspector cap is copied in Initialize and is enforced only when _isPoolHaveMaxSize
        /// is set.
        /// </summary>
        [SerializeField] private int _poolSizeMax;
        [SerializeField] private bool _isPoolHaveMaxSize = true;

        private int _poolSizeMaxValue;
        private bool _poolHasMaxSize;
        
        private List<GameObject> _poolObjects = new List<GameObject>();
        
        public static ObjectPool Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                Initialize();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Initialize()
        {
            _poolSizeMaxValue = _poolSizeMax;
            _poolHasMaxSize = _isPoolHaveMaxSize;
        }

        private void OnDisable()
        {
            foreach (var obj in _poolObjects)
            {
                Destroy(obj);
            }
            
            _poolObjects.Clear();
        }

        /// <summary>
        /// The default rotation is default(Quaternion), which is all zeros rather than the identity
        /// rotation.
        /// </summary>
        public GameObject Get(GameObject obj, Vector3 globalPosition = default, Quaternion globalRotation = default)
        {
            if (obj == null)
            {
                Debug.LogError("Pool get null");
                return null;
            }

            for (int i = 0; i < _poolObjects.Count; i++)
            {
                // Если объект был уничтожен, удаляем его из пула
                if (_poolObjects[i] == null)
                {
                    // Destroyed entries compare equal to null in Unity. Removing one and stepping
                    // i back keeps the next entry from being skipped.
                    _poolObjects.RemoveAt(i);
                    i--;
                    continue;
                }

                // Matching is by name: a copy of prefab "Bullet" is named "Bullet(Clone)".
                // Renaming either the prefab or the clone stops reuse.
                if (obj.name + "(Clone)" == _poolObjects[i].name && !_poolObjects[i].activeSelf)
                {
                    _poolObjects[i].SetActive(true);
                    _poolObjects[i].transform.position = globalPosition;
                    _poolObjects[i].transform.rotation = globalRotation;
                    return _poolObjects[i];
                }
            }

            // The cap counts every pooled object, active or not. With a cap of 10 and ten objects
            // in use, Get logs a warning and returns null.
            if (_poolHasMaxSize && _poolObjects.Count < _poolSizeMaxValue)
            {
                GameObject createdObj = Instantiate(obj, globalPosition, globalRotation);
                _poolObjects.Add(createdObj);
                return createdObj;
            }
            else if (_poolHasMaxSize && _poolObjects.Count >= _poolSizeMaxValue)
            {
                Debug.LogWarning("Pool size is max!");
                return null;
            }
            else if (!_poolHasMaxSize)
            {
                GameObject createdObj = Instantiate(obj, globalPosition, globalRotation);
                _poolObjects.Add(createdObj);
                return createdObj;
            }

            return null;
        }

        public void Return(GameObject obj)
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
        
        /// <summary>
        /// Clears velocity and spin before deactivating. If rb is null, nothing happens, not even
        /// deactivation.
        /// </summary>
        public void Return(GameObject obj, Rigidbody rb) 
        {
            if (obj != null && rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                obj.SetActive(false);
            }
        }
        
        /// <summary>
        /// After time seconds via MstTimer, this runs onBeforeReturn, deactivates the object, then
        /// runs onReturn. The null check happens only when scheduling, so the callbacks still run
        /// if the object is destroyed before the delay ends.
        /// </summary>
        public void Return(GameObject obj, float time, Action onBeforeReturn = null, Action onReturn = null) 
        {
            if (obj != null)
            {
                MstTimer.WaitForSeconds(time, () =>
                {
                    onBeforeReturn?.Invoke();
                    Return(obj);
                    onReturn?.Invoke();
                });
            }
        }
        
        public void ReturnWithParent(GameObject obj, Transform parent) 
        {
            if (obj != null)
            {
                obj.transform.SetParent(parent);
                obj.SetActive(false);
            }
        }

        /// <summary>
        /// Deactivates every live pooled object, handed out or not, without destroying or removing
        /// any of them.
        /// </summary>
        public void ReturnAll()
        {
            for (int i = 0; i < _poolObjects.Count; i++)
            {
                if (_poolObjects[i] != null)
                {
                    _poolObjects[i].SetActive(false);
                }
            }
        }
    }
}
