/*
 * Carries the new instance, its bound item and its position, which MviRepeater passes with the
 * item-created event; values are set only through the constructor.
 */
using System;
using UnityEngine;

namespace QuareTor.Sdk.UX.Mvi
{
    public class RepeaterItemCreatedEventArgs
    {
        public RepeaterItemCreatedEventArgs(GameObject gameObject, object data, int index)
        {
            GameObject = gameObject;
            Data = data;
            Index = index;
        }

        public GameObject GameObject { get; private set; }

        public object Data { get; private set; }

        public int Index { get; private set; }
    }
}
