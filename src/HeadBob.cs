/*
 * Moves the object up and down every frame on a sine wave around a fixed world height, keeping its
 * current x and z.
 */
using UnityEngine;

public class HeadBob : MonoBehaviour
{
    Transform ThisTransform;
    private float ElapsedTime;
    public float Strength = 1f;
    public float BobAmount = 2f;
    public float HeadY = 1.0f;

    // Use this for initialization
    void Start()
    {
        ThisTransform = transform;
    }

    void Update()
    {
        ElapsedTime += Time.deltaTime;

        // With BobAmount 2, one full bob takes about 3.14 seconds, and Strength 1 swings y between
        // HeadY - 1 and HeadY + 1.
        float addY = Mathf.Sin(ElapsedTime * BobAmount) * Strength;
        Vector3 smoothMove = new Vector3(ThisTransform.position.x, (HeadY + addY), ThisTransform.position.z);
        ThisTransform.position = smoothMove;
    }
}
