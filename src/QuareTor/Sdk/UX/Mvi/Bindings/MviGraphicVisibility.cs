/*
 * Enables or disables Graphic components from a bound value. By default only the Graphics on this
 * GameObject are affected; with AffectChildren the whole subtree is, except any part governed by a
 * nested MviGraphicVisibility.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    public class MviGraphicVisibility : MviBindingBase
    {
        public bool AffectChildren;

        private Graphic[] components;
        
        protected override void InitializeBinding()
        {
            if (AffectChildren)
            {
                List<Graphic> allGraphics = new List<Graphic>(GetComponentsInChildren<Graphic>());
                
                // Find mvi graphical visibility items... children with IT component are not affected by our state.
                List<Graphic> viGraphics = allGraphics.FindAll(graphic => graphic.gameObject != gameObject && graphic.gameObject.GetComponent<MviGraphicVisibility>() != null); 
                
                // GetComponentsInChildren includes the object itself, so each nested visibility
                // binding's own Graphic and everything below it are removed.
                for (var i=0; i<viGraphics.Count; i++)
                {
                    var children = new HashSet<Graphic>(viGraphics[i].GetComponentsInChildren<Graphic>());
                    
                    allGraphics.RemoveAll(graphic => children.Contains(graphic));
                }

                components = allGraphics.ToArray();
            }
            else
            {
                components = GetComponents<Graphic>();    
            }
        }

        public override void BindValue(object item)
        {
            ChangeValue(null, item);
        }

        protected override void Changed(object oldValue, object newValue)
        {
            bool visible = false;
            // Null hides. A value whose text parses as a boolean, such as "True" or "false", sets
            // visibility directly; any other value, such as 5, counts as visible because a failed
            // parse is overridden to true.
            if (newValue != null && !bool.TryParse(newValue.ToString(), out visible))
            {
                visible = true;
            }

            // components is filled in InitializeBinding, so before Initialize runs nothing is
            // toggled.
            if (components != null)
            {
                foreach (var graphic in components)
                {
                    graphic.enabled = visible;
                }
            }
        }
    }
}
#pragma warning restore 1591
