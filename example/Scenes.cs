// The game's two scenes, registered with the engine stand-in; each peer builds them in its own load context.
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.Register("Client", ClientScene.Build);
            SceneManager.Register("Room", RoomScene.Build);
        }

        public static void Load(string name) => SceneManager.LoadSceneNow(name);
    }
}
