/*
 * Rebinds the child bindings with the bound value as their context whenever that value changes,
 * keeping the same field path.
 */
using QuareTor.Sdk.Logging;
using UnityEngine;

#pragma warning disable 1591

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    public class MviNestedObject : MviBindingBase
    {
        public override void BindValue(object item)
        {
            BindChildren(FieldPath, item);
        }

        protected override void Changed(object oldValue, object newValue)
        {
            BindValue(newValue);
        }
    }
}
#pragma warning restore 1591
