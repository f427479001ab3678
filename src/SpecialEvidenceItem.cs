/*
 * A tappable evidence object in the scene. Awake gives its materials an indicator shader. Init
 * stores the narration id, the source prefab and two callbacks, and fits a sphere collider to the
 * mesh. A press switches to the pressed shader. The release after a press collects the item: it
 * raises the collected callback, disables the collider so the item cannot be collected again,
 * plays a sound and opens the dialogue. When the dialogue finishes, it reports back with this
 * item.
 */
using System;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.UX.Popup;
using Pegasus.UX.Popup;
using UnityEngine;
using UnityEngine.Events;

public class SpecialEvidenceItem : MonoBehaviour
{
    private const string c_indicatorShaderName = "Pegasus/Environment/Special/Specular Indicator";
    private const string c_buttonDownShaderName = "Pegasus/Environment/Special/Specular IndicatorOnClick";
    private const string c_collectSoundEvent = "Common/UI/UI_CollectObject";

    /// <summary>
    /// Multicast: each Init call adds handlers instead of replacing them, so calling Init twice
    /// makes each callback run twice.
    /// </summary>
    private Action _onCollected;
    private Action<SpecialEvidenceItem> _onDialogDone;

    /// <summary>
    /// Set by OnPointerDown; a release without a press first only resets the shader.
    /// </summary>
    private bool _mouseDown;
    private int _narrationId;
    private Collider _collider;
    private GameObject _sourcePrefab;

    private void Awake()
    {
        ChangeMaterialShaders(Shader.Find(c_indicatorShaderName));
        _collider = GetComponent<Collider>();
    }

    /// <summary>
    /// Runs after Awake, which must already have cached the collider used for sizing below.
    /// </summary>
    public void Init(int narrationId, GameObject sourcePrefab, Action<SpecialEvidenceItem> onDialogDone, Action onCollected)
    {
        _narrationId = narrationId;
        _sourcePrefab = sourcePrefab;
        _onCollected += onCollected;
        _onDialogDone += onDialogDone;
        
        SphereCollider sphereCollider = _collider as SphereCollider;
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (sphereCollider != null && meshFilter != null)
        {
            // Reading MeshFilter.mesh gives this object its own copy of the mesh.
            Mesh mesh = meshFilter.mesh;
            sphereCollider.center = mesh.bounds.center;
            // The distance from the bounds' center to its max corner gives a sphere large
            // enough to cover the whole mesh, which makes the object easier to tap.
            sphereCollider.radius = mesh.bounds.extents.magnitude; // yes we want the furthest corner, not exactly a radius
        }
    }

    private void ChangeMaterialShaders(Shader shader)
    {
        var meshRederers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer meshRenderer in meshRederers)
        {
            // Reading Renderer.material gives each renderer its own material instance, so only
            // this object's shader changes.
            meshRenderer.material.shader = shader;
        }
    }

    public void OnPointerDown()
    {
        _mouseDown = true;
        ChangeMaterialShaders(Shader.Find(c_buttonDownShaderName));
    }

    public void OnMouseUp()
    {
        if (_mouseDown)
        {
            // The collected callback runs before the dialogue opens; the dialogue-done callback
            // runs later and receives this item.
            _onCollected?.Invoke();
            _collider.enabled = false;
            
            AudioEventManager.Instance.PlayEvent(c_collectSoundEvent);

            PopupManager.Instance.Open<DialoguePopup>(
                PopupManager.OpenFlags.Additive,
                popup => popup.Init(_narrationId, _sourcePrefab, () => { _onDialogDone?.Invoke(this); }));
        }

        // Runs for every release, pressed first or not, so the pressed look never stays.
        ChangeMaterialShaders(Shader.Find(c_indicatorShaderName));
        _mouseDown = false;
    }
}
