// Stands in for Unity's Camera: a perspective camera as data, with the screen/world projection math
// done from its transform (looking along its local +z) and the screen (or its target texture) size.
using System;

namespace UnityEngine
{
  public class Camera : Behaviour
  {
    public float fieldOfView { get; set; } = 60f;
    public float nearClipPlane { get; set; } = 0.3f;
    public DepthTextureMode depthTextureMode { get; set; }
    public RenderTexture targetTexture { get; set; }

    private float? _aspect;

    /// <summary>Width over height of the picture; follows the screen (or target texture) until set.</summary>
    public float aspect
    {
      get { return _aspect ?? (float)pixelWidth / pixelHeight; }
      set { _aspect = value; }
    }

    public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
    public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

    /// <summary>The first enabled camera on an active game object tagged "MainCamera"; null when there is none.</summary>
    public static Camera main
    {
      get
      {
        foreach (Camera camera in FindObjectsOfType<Camera>())
        {
          if (camera.enabled && camera.gameObject.CompareTag("MainCamera"))
          {
            return camera;
          }
        }
        return null;
      }
    }

    private float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

    /// <summary>Pixel position of a world point (origin bottom left); z is its distance in front of the camera.</summary>
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
      Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
      float tan = TanHalfFov;
      float ndcX = local.x / (local.z * tan * aspect);
      float ndcY = local.y / (local.z * tan);
      return new Vector3((ndcX + 1f) * 0.5f * pixelWidth, (ndcY + 1f) * 0.5f * pixelHeight, local.z);
    }

    /// <summary>The ray from the near plane through a pixel position into the scene.</summary>
    public Ray ScreenPointToRay(Vector3 position)
    {
      float tan = TanHalfFov;
      float ndcX = position.x / pixelWidth * 2f - 1f;
      float ndcY = position.y / pixelHeight * 2f - 1f;
      Vector3 local = new Vector3(ndcX * tan * aspect, ndcY * tan, 1f);
      Quaternion rotation = transform.rotation;
      Vector3 origin = transform.position + rotation * (local * nearClipPlane);
      return new Ray(origin, rotation * local);
    }
  }
}
