/*
 * An empty component with no behaviour; MviController's Update performs the interval-driven checks
 * instead.
 */
using System;
using Brivatec;
using Brivatec.Sdk;
using QuareTor.Sdk.Logging;
using UnityEngine;

#pragma warning disable 1591

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    [Obsolete("MviController manages interval updates now, this behavior should be removed.")]
    public class MviIntervalUpdate : MonoBehaviour
    {

    }
}
#pragma warning restore 1591
