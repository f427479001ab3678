using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuareTor.Sdk.Logging;
using QuareTor.Sdk.UX.Mvi.Bindings;
using UnityEngine;

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    /// <summary>
    /// An MVI binding used to generate a child object from a template for each object in an iterator. This is something like a
    /// vertical layout group, but as a graphical layout group cannot be bound to it is not very useful in that respect.
    /// Instead this iterates through each object in the bound iterator and creates an instance of the repeated item, and passes the
    /// iterated object as the 'parent object' for the MviBindingBase in that object, or else if there are none, and assumes it is
    /// binding to a string.
    /// </summary>
    public class MviRepeater : MviBindingBase
    {
        /// <summary>
        /// Template that is cloned once per item. If left unset, the first child becomes the
        /// template when the binding is initialised.
        /// </summary>
        public GameObject RepeatedItem;

        /// <summary>
        /// Name of the template before the " (repeater item template)" suffix is added. Each clone
        /// is named from it, e.g. "Row (3)".
        /// </summary>
        [HideInInspector]
        public string TemplateName;

        [HideInInspector]
        public bool Initialized = false;

        /// <summary>
        /// When set, every bind destroys all clones and builds new ones, instead of reusing the
        /// existing children.
        /// </summary>
        public bool AlwaysInstantiateOnBind;

        /// <summary>
        /// Spreads instantiation over frames. This only takes effect while the object is active in
        /// the hierarchy, because a coroutine cannot run otherwise.
        /// </summary>
        public bool AsyncInstantiate;

        /// <summary>
        /// How many clones are created per frame when instantiating asynchronously.
        /// </summary>
        [Range(1, 20)] public int NewInstancesPerFrame;

        public bool SendItemCreatedEvents;

        /// <summary>
        /// The number of new objects we need to create (is negative if we need to destroy objects)
        /// </summary>
        private int _delta = 0;

        /// <summary>
        /// Shared countdown across destroy and create. When it passes zero an exception is thrown,
        /// which stops a runaway loop after about 1000 operations beyond the expected number.
        /// </summary>
        private int _sanity = 0;

        /// <summary>
        /// Index of the next item to instantiate. It doubles as the list index and the child-name
        /// suffix.
        /// </summary>
        private int _index = 0;

        private List<object> _items = null;

        /// <summary>
        /// Adjust existing children of currently bound object to count
        /// </summary>
        private void SetupChildObjects(int count)
        {
            // Child 0 is the template, so it is not counted. With 5 clones present and count 3,
            // the delta is -2.
            _delta = count - (transform.childCount - 1);
            _sanity = 1000 + count + transform.childCount;

            // Stop any instantiation still running from an earlier bind before the delta and index
            // are reset.
            if (_coInstantiate != null)
            {
                StopCoroutine(_coInstantiate);
                _coInstantiate = null;
            }

            // Destroy excess
            while (_delta < 0)
            {
                // Delete last item
                var go = transform.GetChild(transform.childCount - 1).gameObject;

                // Disconnect children from the actual UI
                go.transform.SetParent(null);

                // Destroy it
                Destroy(go);

                ++_delta;

                if (_sanity-- <= 0) throw new Exception("fail");
            }

            // New clones continue after the ones kept, so the first new item takes the index of
            // the current clone count.
            _index = Mathf.Max(0, transform.childCount - 1);

            if (AsyncInstantiate && gameObject.activeInHierarchy)
            {
                // Remaining creation happens in CoInstantiate. In that case the caller sees a
                // positive _delta still pending.
                if (_coInstantiate == null)
                {
                    _coInstantiate = StartCoroutine(CoInstantiate());
                }
            }
            else
            {
                // Create more if required
                while (_delta > 0)
                {
                    InstantiateSingleItem();
                }
            }
        }

        private Coroutine _coInstantiate;

        /// <summary>
        /// Creates up to NewInstancesPerFrame clones each frame until the delta reaches zero.
        /// </summary>
        private IEnumerator CoInstantiate()
        {
            while (_delta > 0)
            {
                for (int i = 0; i < Mathf.Max(1, NewInstancesPerFrame); ++i)
                {
                    if (_delta <= 0) break;

                    InstantiateSingleItem();
                }


                yield return null;
            }

            _coInstantiate = null;
        }
        private void InstantiateSingleItem()
        {
            var instance = Instantiate(RepeatedItem, transform);
            instance.name = TemplateName + " (" + _index + ")";
            // The template carries MviDoNotBindMarker. Removing it from the clone lets the clone's
            // bindings be scanned.
            Destroy(instance.GetComponent<MviDoNotBindMarker>()); // Stop MVI from ignoring this object now that it has been instantiated

            InitializeMviBindingBase(ViewModel, instance, true);

            instance.SetActive(true);
            --_delta;

            if (_sanity-- <= 0) throw new Exception("fail");

            MviBindingBase[] bindings = instance.GetComponents<MviBindingBase>();

            Log.Trace(() => string.Format("{0} found {1} bindings in child item: {2}", name, bindings.Length,
                string.Join(", ", (from b in bindings select b.GetType().Name).ToArray())));

            // A clone with no binding gets a plain base binding, so that BindChildren still has an
            // element 0 to call.
            if (bindings == null || bindings.Length == 0)
            {
                // Add anyway to make sure the binding can pass events down
                bindings = new MviBindingBase[] { instance.AddComponent<MviBindingBase>() };
            }

            foreach (MviBindingBase binding in bindings)
            {
                binding.BindFromParent(_items[_index]);
            }

            string repeaterPath = FieldPath + "[" + _index + "]";
            // Children bind under an indexed path such as "Items[2]".
            bindings[0].BindChildren(repeaterPath, _items[_index]);

            if (SendItemCreatedEvents)
            {
                ViewModel.Event(MviEventConstants.RepeaterItemCreated, new RepeaterItemCreatedEventArgs(instance, _items[_index], _index), this);
            }


            ++_index;
        }

        /// <summary>
        /// Called when the observed value is modified - this should update the UI
        /// </summary>
        /// <param name="item"></param>
        public override void BindValue(object item)
        {
            // A null value leaves the existing clones untouched.
            if (item == null)
            {
                return;
            }

            if (!(item is IEnumerable))
            {
                throw new ArgumentException("Item bound to MviRepeater must be IEnumerable (it is " + item.GetType() + ")", "item");
            }

            var enumerable = (IEnumerable)item;

            if (RepeatedItem == null)
            {
                Log.Warn(() => string.Format("Template of {0} (field {1}, path {2}) is null", GetGameObjectPath(transform), FieldName, FieldPath));
                return;
            }

            // The enumerable is copied into a list so that it can be indexed and counted once.
            _items = new List<object>();

            foreach (object obj in enumerable)
            {
                _items.Add(obj);
            }

            if (AlwaysInstantiateOnBind)
            {
                // Destroying everything first forces every item to be rebuilt from the template.
                SetupChildObjects(0);
            }
            SetupChildObjects(_items.Count);

            // Only clones that already existed are rebound here. New clones are bound as they are
            // created. With async on, _delta counts the ones still pending.
            int numberOfExistingItems = (_items.Count - _delta);

            for (int i = 0; i < numberOfExistingItems; ++i)
            {
                // Offset by 1 to skip the template at child 0.
                var instance = transform.GetChild(i + 1).gameObject;

                MviBindingBase[] bindings = instance.GetComponents<MviBindingBase>();
                Log.Trace(() => string.Format("{0} found {1} bindings in child item: {2}", name, bindings.Length,
                    string.Join(", ", (from b in bindings select b.GetType().Name).ToArray())));

                if (bindings == null || bindings.Length == 0)
                {
                    bindings = new MviBindingBase[] { instance.AddComponent<MviBindingBase>() };
                }

                foreach (MviBindingBase binding in bindings)
                {
                    binding.BindFromParent(_items[i]);
                }

                string repeaterPath = FieldPath + "[" + i + "]";
                bindings[0].BindChildren(repeaterPath, _items[i]);
            }
        }

        public override void BindFromParent(object parent)
        {
            base.BindFromParent(parent);

            // Watch the list's contents so that adding or removing items triggers Changed.
            // LastNewValue must be an IEnumerable at this point.
            object retainValue = ViewModel.Watcher.WatchContents((IEnumerable)LastNewValue, this);

            Changed(null, retainValue);
        }

        private bool IsPrefab(GameObject gameObject)
        {
            // Prefab assets have no scene, so their scene name is empty.
            return string.IsNullOrEmpty(gameObject.scene.name);
        }

        /// <summary>
        /// Called once upon creation
        /// </summary>
        protected override void InitializeBinding()
        {
            // Guards against setting up the template twice, which would stack markers and
            // suffixes.
            if (Initialized) return;

            if (RepeatedItem == null)
            {
                Log.Debug(() => string.Format("Repeater {0} {1}: Repeated item not set, using first child.", GetGameObjectPath(transform), FieldPath));
                // This needs at least one child. With no children and no RepeatedItem set,
                // GetChild throws.
                RepeatedItem = transform.GetChild(0).gameObject;
            }
            else
            {
                if (IsPrefab(RepeatedItem))
                {
                    Log.Debug(() => "Repeated item seems to be prefab, instantiating");

                    GameObject originalTemplate = RepeatedItem;
                    // A prefab is cloned under this transform so that it sits at child 0 like an
                    // inline template.
                    GameObject template = Instantiate(originalTemplate, transform);
                    RepeatedItem = template;
                }
            }

            // Prevent a previous repeater item being scanned when setting the value of this repeater
            RepeatedItem.AddComponent<MviDoNotBindMarker>();

            Log.Trace(() => string.Format("Saving template {0} for repeater {1} (field name {2})",
                RepeatedItem.name, GetGameObjectPath(transform), FieldName));

            TemplateName = RepeatedItem.name;
            RepeatedItem.name += " (repeater item template)";
            // The template stays hidden. Clones are activated explicitly when they are created.
            RepeatedItem.SetActive(false);



            Initialized = true;
        }

        protected override void Changed(object oldValue, object newValue)
        {
            // A null new value rebinds the last non-null list, so a null change does not clear the
            // items.
            BindValue(newValue == null ? LastNewValue : newValue);
        }

        public override void ChangeValue(object oldValue, object newValue)
        {
            if (newValue != null)
            {
                // Null values are not stored, so LastNewValue always keeps the last real list.
                LastNewValue = newValue;
            }
            LastOldValue = oldValue;

            Changed(oldValue, GetDisplayItem(newValue));
        }
    }
}
