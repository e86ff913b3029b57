/*
 * Sends the locally stored nickname to the server, which writes it to the synchronized Nickname
 * value and repeats it to all observers.
 */
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using General.Interface;

public class NicknameView : NetworkBehaviour
{
    [AllowMutableSyncType]
    public SyncVar<string> Nickname = new SyncVar<string>();

    public override void OnStartClient()
    {
        
    }

    /// <summary>
    /// Call this from the owning client, because FishNet ServerRpcs reject callers that are not the
    /// owner by default.
    /// </summary>
    public void Init()
    {
        Server_SetNickname(InterfaceManager.Instance.Setting.GetNickname());
    }

    [ServerRpc]
    private void Server_SetNickname(string nickname)
    {
        Nickname.Value = nickname;
        ObserversRpc_SetNickname(nickname);
    }

    [ObserversRpc(RunLocally = true)]
    private void ObserversRpc_SetNickname(string nickname)
    {
    }
}
