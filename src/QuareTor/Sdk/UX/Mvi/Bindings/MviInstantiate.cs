/*
 * Instantiates the bound GameObject prefab as a child and binds the clone's bindings with this
 * binding's own context. Changed replaces the clone when the value reference changes or when
 * AlwaysInstantiateOnBind forces it; otherwise it only rebinds the clone it already has. The
 * parent's child-binding search stops at this component unless PreserveBindingContext is set, so
 * bindings inside the clone are reached only through DoBinding.
 */
using System.Linq;
using QuareTor.Sdk.Logging;
using UnityEngine;

#pragma warning disable 1591
namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    public class MviInstantiate : MviBindingBase
    {
        public LayerMask ChildLayerOverride;

        [Tooltip("Overrides the name of the instantiated GameObject, if specified.")]
        public string NameOverride;

        [HideInInspector]
        public object CurrentValue;

        private GameObject _instantiatedObject;

        public bool AlwaysInstantiateOnBind;
        private bool _forceInstantiate;

        public override void BindValue(object item)
        {
            // Does not call the base, so PreserveBindingContext has no effect here; it only arms a
            // forced re-instantiation for the Changed call that BindFromParent makes next.
            _forceInstantiate = AlwaysInstantiateOnBind;
        }

        protected override void Changed(object oldValue, object newValue)
        {
            // If the value remains the same - let the child bindings bind themselves again.
            if (_instantiatedObject != null && CurrentValue == newValue && !_forceInstantiate)
            {
                // == on object compares references, so an equal but distinct value still counts as
                // new.
                DoBinding();
                return;
            }

            _forceInstantiate = false;

            // Otherwise destroy any old instantiated child and instantiate the new.
            CurrentValue = newValue;
            if (_instantiatedObject != null)
            {
                Destroy(_instantiatedObject);
                _instantiatedObject = null;
            }

            if (CurrentValue == null)
            {
                return;
            }

            // The value must be a GameObject; any other type throws here, and ChangeValue catches
            // and logs it.
            _instantiatedObject = Instantiate((GameObject)CurrentValue);
            _instantiatedObject.transform.SetParent(transform, false);
            _instantiatedObject.transform.localPosition = Vector3.zero;

            if (!string.IsNullOrEmpty(NameOverride))
            {
                _instantiatedObject.transform.name = NameOverride;
            }

            var layer = LayermaskToLayer(ChildLayerOverride);
            // A zero mask means no override; LayermaskToLayer would return -1 for it.
            if (ChildLayerOverride.value != 0)
            {
                foreach (var trans in _instantiatedObject.GetComponentsInChildren<Transform>(true))
                {
                    trans.gameObject.layer = layer;
                }
            }

            // includeCurrent makes the clone's root bindings receive the view model too, along
            // with all of its descendants.
            InitializeMviBindingBase(ViewModel, _instantiatedObject, includeCurrent:true);

            DoBinding();
        }

        /// <summary>
        /// Returns the index of the highest set bit: mask value 256 shifts nine times to reach
        /// zero, giving 9 - 1 = 8. A multi-bit mask keeps only its highest layer.
        /// </summary>
        public static int LayermaskToLayer(LayerMask layerMask)
        {
            var layerNumber = 0;
            var layer = layerMask.value;

            while (layer > 0)
            {
                layer = layer >> 1;
                layerNumber++;
            }

            return layerNumber-1;
        }

        private void DoBinding()
        {
            var bindings = _instantiatedObject.GetComponents<MviBindingBase>();
            Log.Trace(() => $"{name} found {bindings.Length} bindings in child item: {string.Join(", ", bindings.Select(b => b.GetType().Name).ToArray())}");

            if (bindings == null || bindings.Length == 0)
            {
                // A plain MviBindingBase is added so there is always a binding whose BindChildren
                // can reach the clone's descendants.
                bindings = new[] {_instantiatedObject.AddComponent<MviBindingBase>()};
            }

            foreach (var bind in bindings)
            {
                bind.Initialize(ViewModel);
            }

            foreach (var bind in bindings)
            {
                bind.BindFromParent(BindingContext);
            }

            // The clone's descendants are bound with this binding's context, not with the prefab
            // value, and bindings[0] caches the search result.
            bindings[0].BindChildren(FieldPath, BindingContext);
        }
    }
}
#pragma warning restore 1591
