using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using UnityEngine;

namespace Pegasus.UX
{
    /// <summary>
    /// Named UI colors (button on/off states, tab states, dimmed map icons) kept in one asset so
    /// screens share them.
    /// </summary>
    [CreateAssetMenu(fileName = "ColorHolder.asset", menuName = "Pegasus/ColorHolder")]
    public class ColorHolder : AssetHolder<ColorHolder>
    {
        [Serializable]
        public class NamedColor
        {
            public string Name;
            public Color Color = Color.white;
        }

        [SerializeField] private List<NamedColor> _colors = new List<NamedColor>();

        /// <summary>
        /// The first color with the name; white when there is none.
        /// </summary>
        public Color GetColorByName(string colorName)
        {
            NamedColor namedColor = _colors.Find(c => c.Name == colorName);
            return namedColor != null ? namedColor.Color : Color.white;
        }
    }
}
