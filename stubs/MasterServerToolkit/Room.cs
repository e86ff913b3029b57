// Stand-in for MasterServerToolkit: the room server's side. RoomServerManager registers the room on the master with
// the options its peer was spawned with.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace MasterServerToolkit.MasterServer
{
    public class RoomServerManager : MonoBehaviour
    {
        public RoomController RoomController { get; private set; }
        public UnityEvent<RoomController> OnRoomRegisteredEvent = new UnityEvent<RoomController>();

        void Start()
        {
            if (MstLink.RoomOptions == null) return;
            var options = new RoomOptions { CustomOptions = new MstProperties(MstLink.RoomOptions) };
            if (MstLink.SaveRoom(options.CustomOptions) < 0)
            {
                Debug.LogError("Failed to register the room on the master server");
                return;
            }
            RoomController = new RoomController { Options = options };
            Debug.Log($"Room registered: {options.CustomOptions.ToReadableString("; ", "=")}");
            OnRoomRegisteredEvent.Invoke(RoomController);
        }
    }

    public class RoomController
    {
        public RoomOptions Options { get; internal set; }

        /// <summary>
        /// The callback runs before SaveOptions returns, while in MasterServerToolkit it runs when
        /// the master answers.
        /// </summary>
        public void SaveOptions(RoomOptions options, Action<bool, string> callback)
        {
            bool saved = MstLink.SaveRoom(options.CustomOptions) >= 0;
            if (saved) Options = options;
            callback?.Invoke(saved, saved ? null : "the master server is not reachable");
        }
    }

    public class RoomOptions
    {
        public MstProperties CustomOptions { get; set; } = new MstProperties();
    }
}
