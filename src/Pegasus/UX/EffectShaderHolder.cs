/*
 * Switches a material's shader between interchangeable variants: normal, indicator and dissolve.
 * Sets of variants come from the inspector. On first use, while the static cache is empty, they
 * are indexed into a static dictionary keyed by shader name, and every variant's name maps to its
 * whole set. Because of that, a material showing any variant can be moved to any other. Materials
 * whose shader name is not in the cache are left unchanged.
 */
using QuareTor.Sdk.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.UX
{	
    public class EffectShaderHolder : AssetHolder<EffectShaderHolder>
    {
        [Serializable]
        public struct EffectShaderSet
        {
            public Shader Normal;
            public Shader Indicator;
            public Shader Dissolve;

            /// <summary>
            /// A missing indicator or dissolve variant falls back to Normal.
            /// </summary>
            public Shader GetShader(EffectShaderType type)
            {
                if(type == EffectShaderType.Indicator)
                    return Indicator != null ? Indicator : Normal;
                if(type == EffectShaderType.Dissolve)
                    return Dissolve != null ? Dissolve : Normal;
                return this.Normal;
            }
        }

        [SerializeField]
        private List<EffectShaderSet> _shaderSets = new List<EffectShaderSet>();

        /// <summary>
        /// Static, so it is shared by every instance. Init only fills it while it is empty, which
        /// means the first instance to use it decides its contents.
        /// </summary>
        private static Dictionary<string, EffectShaderSet> _cache = new Dictionary<string, EffectShaderSet>();

        private void Init()
        {
            for (int i = 0; i < _shaderSets.Count; i++)
            {
                var set = _shaderSets[i];
                // Normal must be assigned, since its name is always read. Optional variants
                // without a shader are not indexed.
                string normalKey = set.Normal.name;
                string indicatorKey = set.Indicator != null ? set.Indicator.name : null;
                string dissolveKey = set.Dissolve != null ? set.Dissolve.name : null;

                // When a shader name appears in several sets, the first set listed keeps it.
                if(!_cache.ContainsKey(normalKey))
                    _cache.Add(normalKey, set);

                if(indicatorKey != null && !_cache.ContainsKey(indicatorKey))
                    _cache.Add(indicatorKey, set);

                if(dissolveKey != null && !_cache.ContainsKey(dissolveKey))
                    _cache.Add(dissolveKey, set);
            }
        }

        public EffectShaderSet this[Shader key]
        {
            get
            {
                if(_cache == null || _cache.Count == 0)
                    Init();

                if(_cache.ContainsKey(key.name))
                    return _cache[key.name];

                // For an unknown shader, a set is returned with all three slots set to that
                // shader, so GetShader hands back the same shader.
                return new EffectShaderSet() { Normal = key, Indicator = key, Dissolve = key };
            }
        }

        public void SetShader(Renderer renderer, EffectShaderType type)
        {
            if(_cache == null || _cache.Count == 0)
                Init();

            // Renderer.materials returns this renderer's own material instances, so only this
            // renderer is changed.
            foreach (var mat in renderer.materials)
            {
                var matShader = mat.shader;

                if(_cache.ContainsKey(matShader.name))
                {
                    ChangeShader(mat, type);
                }
            }
        }
        public void SetShader(Material mat, EffectShaderType type)
        {
            if(_cache == null || _cache.Count == 0)
                Init();

            ChangeShader(mat, type);
        }

        void ChangeShader(Material mat, EffectShaderType type)
        {
            var matShader = mat.shader;
            if(_cache.ContainsKey(matShader.name))
            {
                var artShader = _cache[matShader.name].GetShader(type);
                if(artShader == null)
                    return;
                // The shader is only reassigned when the name differs, so a material already
                // showing the wanted variant is not touched.
                if (mat.shader.name != artShader.name)
                {
                    mat.shader = artShader;
                }
            }
        }
    }
}
