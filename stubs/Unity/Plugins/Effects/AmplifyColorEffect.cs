// Stand-in for the Amplify Color camera effect (global-namespace AmplifyColorEffect): colour
// grading settings; nothing is rendered.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
    public float BlendAmount;
    public Texture LutTexture;
    public Texture LutBlendTexture;
}
