/*
 * An asset holding runtime audio parameters, with lookup by DefinitionID through a dictionary
 * built lazily on the first lookup.
 */
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace QuareTor.Sdk.Audio
{
    [CreateAssetMenu(fileName = "RuntimeParameterHolder", menuName = "Audio/Runtime Parameter Holder", order = 1)]
    public class RuntimeParameterHolder : AssetHolder<RuntimeParameterHolder>, IAudioAssetHolder
    {
        public List<RuntimeParameter> Parameters;

        /// <summary>
        /// Built once on the first lookup; later changes to Parameters are not reflected in it.
        /// </summary>
        private Dictionary<string, RuntimeParameter> _parameterDictionary;

        /// <summary>
        /// Replaces any existing parameters with a single default entry.
        /// </summary>
        public void Init()
        {
            Parameters = new List<RuntimeParameter>();
            Parameters.Add(new RuntimeParameter());
        }

        /// <summary>
        /// The first call fills the dictionary. For a duplicate id, the first entry is kept and
        /// later ones are skipped with a warning.
        /// </summary>
        public RuntimeParameter FindParameterByDefinitionId(string definitionId)
        {
            if (_parameterDictionary == null)
            {
                _parameterDictionary = new Dictionary<string, RuntimeParameter>();
                foreach (var item in Parameters)
                {
                    try
                    {
                        _parameterDictionary.Add(item.DefinitionID, item);
                    }
                    catch (System.ArgumentException)
                    {
                        Debug.LogWarning("RuntimeParameterHolder has duplicate parameter names! Duplicates of " + item.DefinitionID + " are excluded from runtime dictionary.");
                    }
                }
            }
            RuntimeParameter parameter = null;
            // TryGetValue leaves parameter null when the id is missing, so callers receive null.
            _parameterDictionary.TryGetValue(definitionId, out parameter);
            return parameter;
        }
    }
}
