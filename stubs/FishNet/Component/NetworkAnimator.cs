// Stand-in for FishNet: NetworkAnimator sets its animator; what the owner or the server sets reaches the other peers.
using FishNet.Object;
using UnityEngine;

namespace FishNet.Component.Animating
{
    public class NetworkAnimator : NetworkBehaviour
    {
        [SerializeField] Animator _animator;
        const string Key = "FishNet.Component.Animating.NetworkAnimator::";

        public Animator Animator => _animator ? _animator : _animator = GetComponent<Animator>();
        public void SetAnimator(Animator animator) => _animator = animator;

        public void SetTrigger(string name) => Set(0, name, 0f);
        public void ResetTrigger(string name) => Set(1, name, 0f);
        public void SetBool(string name, bool value) => Set(2, name, value ? 1f : 0f);
        public void SetFloat(string name, float value) => Set(3, name, value);

        void Set(byte kind, string name, float value)
        {
            Apply(kind, name, value);
            if (IsOwner) SendRpc___(this, Key + nameof(Server_Set), new object[] { kind, name, value });
            else if (IsServerInitialized) SendRpc___(this, Key + nameof(Observers_Set), new object[] { kind, name, value });
        }

        void Apply(byte kind, string name, float value)
        {
            if (!Animator) return;
            switch (kind)
            {
                case 0: _animator.SetTrigger(name); break;
                case 1: _animator.ResetTrigger(name); break;
                case 2: _animator.SetBool(name, value != 0f); break;
                default: _animator.SetFloat(name, value); break;
            }
        }

        [ServerRpc]
        void Server_Set(byte kind, string name, float value)
        {
            Apply(kind, name, value);
            SendRpc___(this, Key + nameof(Observers_Set), new object[] { kind, name, value });
        }

        [ObserversRpc(ExcludeOwner = true)]
        void Observers_Set(byte kind, string name, float value) => Apply(kind, name, value);
    }
}
