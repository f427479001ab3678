/*
 * Publishes global shader values: the fade texture once on Awake, and unscaled time every frame,
 * in edit mode as well as play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetGlobalFloats : MonoBehaviour
{
    [SerializeField] private Texture _dissolveFadeTex;
    private static readonly int _unscaledTime = Shader.PropertyToID("_unscaledTime");

    private static readonly int _DissolveFadeTexId = Shader.PropertyToID("_FadeTex");

    private void Update()
    {
        // Unscaled time keeps advancing when Time.timeScale is 0, so shaders reading it still
        // animate while paused.
        Shader.SetGlobalFloat(_unscaledTime, Time.unscaledTime);
    }

    public void Awake()
    {
        Shader.SetGlobalTexture(_DissolveFadeTexId, _dissolveFadeTex);
    }

    public static void SetDissolveFadeTex()
    {
        Texture _activeTexture = Shader.GetGlobalTexture(_DissolveFadeTexId);
    }
}
