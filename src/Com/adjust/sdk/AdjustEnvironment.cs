/*
 * Lists the two environments, Sandbox as 0 and Production as 1.
 */
using UnityEngine;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox     = 0,
        Production  = 1
    }
}
