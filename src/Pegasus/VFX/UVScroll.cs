/*
 * Scrolls one texture property on every material of a renderer at a fixed rate per second.
 */
using UnityEngine;

namespace Pegasus.VFX
{
    public class UVScroll : MonoBehaviour
    {
        [SerializeField] private Renderer             _renderer;
        [SerializeField] private string               _texPropertyName;
        [SerializeField] private Vector2              _scrollDirection;

        private                  Material[]           _mats;
        private                  int                  _textureId;

        public void Awake()
        {
            // Renderer.materials gives this renderer its own material instances, so the scrolling
            // does not change shared materials.
            _mats = _renderer.materials;
            _textureId = Shader.PropertyToID(_texPropertyName);
        }

        public void Update()
        {
            for (int i = 0; i < _mats.Length; i++)
            {
                // The offset grows by direction times frame time; a direction of (0.5, 0) moves
                // half a tile per second.
                _mats[i].SetTextureOffset(_textureId, _mats[i].GetTextureOffset(_textureId) + Time.deltaTime * _scrollDirection);
            }
        }
    }
}
