/*
 * Enable and Disable, marked server-only, toggle a mode's canvas on observers through an RPC that
 * excludes the server, whose own canvas stays unchanged.
 */
using FishNet.Object;
using UnityEngine;

public class Interface_Mode_Base : NetworkBehaviour
{
    [Server]
    public void Enable()
    {
            Observer_StateCanvas(true);
    }
    [Server]
    public void Disable()
    {
            Observer_StateCanvas(false);
    }
    [ObserversRpc(ExcludeServer = true)]
    private void Observer_StateCanvas(bool isEnable)
    {
        _canvas.enabled = isEnable;
    }

    [SerializeField] protected Canvas _canvas;
}
