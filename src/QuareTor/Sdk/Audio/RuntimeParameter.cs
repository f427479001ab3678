/*
 * A serializable named runtime audio parameter with a value, a parameter type and a Seek value
 * that defaults to 1.
 */
using System;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace QuareTor.Sdk.Audio
{
    [Serializable]
    public class RuntimeParameter
    {
        public string DefinitionID;
        public float Value;
        public ParameterType Type;
        public float Seek = 1f;
    }
}
