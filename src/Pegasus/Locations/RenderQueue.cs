using UnityEngine;

namespace Pegasus.Locations
{
	/// <summary>
	/// To be used on any renderer we want to offset the queue by
	/// </summary>
	public class RenderQueue : MonoBehaviour
	{
		[SerializeField, Header("Geometry is 2000")
		, Header("Fix character outlines is 2400")
		, Header("AlphaTest is 2450"), Header("Transparent is 3000")]
		private Renderer _renderer;
		[SerializeField]
		private int _renderQueue = 2400;

		private void Start()
		{
			if (_renderer != null)
			{
				// Reading materials gives per-renderer material instances, so only this renderer's
				// queue changes, not the shared materials.
				Material[] materials = _renderer.materials;
				for (int i = 0; i < materials.Length; i++)
				{
					materials[i].renderQueue = _renderQueue;
				}
				// The array is assigned back so the edited materials are applied to the renderer.
				_renderer.materials = materials;
			}
		}
	}
}
