/*
 * Opens or closes a door by setting the isOpen bool on its Animator; Open and Close are plain
 * local calls, not network RPCs.
 */
using UnityEngine;
using FishNet.Object;

public class Door : NetworkBehaviour
{
    private const string IS_OPEN_TRANSITION_NAME = "isOpen";

    [SerializeField]
    private Animator _animator;

    public void Open()
    {
        _animator.SetBool(IS_OPEN_TRANSITION_NAME, true);
    }

    public void Close()
    {
        _animator.SetBool(IS_OPEN_TRANSITION_NAME, false);
    }
}
