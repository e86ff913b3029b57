/*
 * Sets up the character's skin on start; GetSkinData always returns 0, and UpdateSkin ignores its
 * index and only caches the mesh renderer's material the first time it runs.
 */
using UnityEngine;

namespace Online.Player
{
    public class PlayerSkinManager : MonoBehaviour
    {
        /// <summary>
        /// Holds -1 until Start overwrites it.
        /// </summary>
        public int SelectedSkinIndex { get; set; } = -1;

        [SerializeField] private SkinnedMeshRenderer _characterMeshRenderer;

        private Material _characterMaterial;

        public void Start()
        {
            SelectedSkinIndex = GetSkinData("SelectedPlayerSkin");
            UpdateSkin(SelectedSkinIndex);
            UpdateSkin(SelectedSkinIndex);
        }

        private void OnSkinChanged()
        {
            UpdateSkin(SelectedSkinIndex);
        }

        private void UpdateSkin(int skinIndex)
        {
            if (_characterMaterial == null)
            {
                _characterMaterial = _characterMeshRenderer.material;
            }
        }

        private int GetSkinData(string key)
        {
            return 0;
        }
    }
}
