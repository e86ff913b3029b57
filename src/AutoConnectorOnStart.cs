/*
 * A MonoBehaviour whose Start is empty, so it does no work when attached.
 */
using UnityEngine;

public class AutoConnectorOnStart : MonoBehaviour
{
    private void Start()
    {
    }
}
