/*
 * Exposes an integer node id set in the Inspector, read-only at runtime.
 */
using UnityEngine;

public class SpecialEvidenceNode : MonoBehaviour
{
    [SerializeField] private int _nodeId;

    public int NodeId => _nodeId;
}
