using System;
using System.Collections.Generic;
using System.Reflection;
using Brivatec.Sdk;
using QuareTor.Sdk.Logging;
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable 1591

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    /// <summary>
    /// Base for every binding component. A binding reads FieldName from its BindingContext through
    /// the view model's watcher, optionally maps the value through Query, and hands the result to
    /// Changed, which each subclass must override.
    /// </summary>
    public class MviBindingBase : MonoBehaviour, IValueChangeHandler
    {
        public string FieldName;
        public string Query;
        public bool PreserveBindingContext;

        private string _lastFieldPathToken;
        private bool _queryDisabled = false;
        private BindingsDictionary bindings;
        protected static ILog Log = LogManager.GetLogger<MviBindingBase>();
        /// <summary>
        /// Static, so a warning for a given path and type pair is logged once per process across
        /// all bindings, not once per binding.
        /// </summary>
        private static HashSet<string> _issuedBindingWarnings = new HashSet<string>();

        public string FieldPath { get; private set; }
        protected ViewModelBase ViewModel { get; set; }

        /// <summary>
        /// Item that the current field path token (property or variable name) is bound on.
        /// </summary>
        public object BindingContext { get; private set; }

        /// <summary>
        /// The first exception permanently disables the query for this binding until Initialize or
        /// BindFromParent resets the flag, so a failing query logs once instead of every check.
        /// </summary>
        private object TryQuery(object context)
        {
            if (_queryDisabled)
            {
                return null;
            }

            try
            {
                return ViewModel.Query(Query, context, this);
            }
            catch (Exception e)
            {
                _queryDisabled = true;
                Log.Warn(() => $"Query '{Query}' failed for {GetType().Name} {GetGameObjectPath(transform)} and has been disabled. The exception is: {e.Message}{Environment.NewLine}{e.StackTrace}");
            }

            return null;
        }

        /// <summary>
        /// With no Query the raw value passes through; with a Query but no view model the result is
        /// null, so subclasses must handle null display values.
        /// </summary>
        protected object GetDisplayItem(object original)
        {
            // No additional configuration has been made to how the bound object value should be displayed.
            if (string.IsNullOrEmpty(Query))
            {
                return original;
            }

            // A query binding is specified, but either there is no view model or the viewmodel could not process the query.
            if (ViewModel == null)
            {
                return null;
            }

            return TryQuery(original);
        }

        /// <summary>
        /// Override this to get access to values on the object the binding is specified on.
        /// Remember to call the base function.
        /// </summary>
        /// <param name="item">the value of the field for current binding context.</param>
        public virtual void BindValue(object item)
        {
            if (PreserveBindingContext)
            {
                BindChildren(FieldPath, BindingContext);
            }
        }

        protected object LastNewValue { get; set; }
        protected object LastOldValue { get; set; }

        /// <summary>
        /// Last values are recorded before Changed runs, so UpdateQuery compares against them even
        /// if Changed throws; exceptions are logged, not propagated.
        /// </summary>
        public virtual void ChangeValue(object oldValue, object newValue)
        {
            LastNewValue = newValue;
            LastOldValue = oldValue;

            try
            {
                Changed(oldValue, GetDisplayItem(newValue));
            }
            catch (Exception e)
            {
                Log.Error(() => $"Binding failed for {GetType()} of {GetGameObjectPath(transform)}. Exception: {e}");
            }
        }

        /// <summary>
        /// Call this to check whether the result of the query in <see cref="Query"/> has changed and should the binding result, it will call <see cref="Changed"/>.
        /// </summary>
        public void UpdateQuery()
        {
            // Query is not specified.
            if (string.IsNullOrEmpty(Query))
            {
                return;
            }

            // The query is re-run against the current binding context, and Changed fires only when
            // the result differs by Equals from the last value, so an unchanged result causes no
            // redraw.
            var newResult = TryQuery(BindingContext);
            if (Equals(newResult, LastNewValue))
            {
                return;
            }

            LastOldValue = LastNewValue;
            LastNewValue = newResult;
            
            try
            {
                Changed(LastOldValue, newResult);
            }
            catch (Exception e)
            {
                Log.Error(() => $"Binding failed for {GetType()} of {GetGameObjectPath(transform)}. Exception: {e}");
            }
        }

        /// <summary>
        /// Throws rather than doing nothing so a subclass that forgets to override fails loudly;
        /// MviInstantiate may add a bare base instance, which would hit this if it ever receives a
        /// value.
        /// </summary>
        protected virtual void Changed(object oldValue, object newValue)
        {
            throw new InvalidOperationException("Changed must be overridden in inherited class.");
        }

        /// <summary>
        /// Override this if you need to do some initialization of the binding, before the actual bind process happens. This function is called after the dependencies <see cref="ViewModel"/>,<see cref="MviBindingBase.BindingContext"/> and <see cref="MviBindingBase.BindingContext"/> have been initialized.
        /// </summary>
        protected virtual void InitializeBinding()
        {
            // There is no default initialization. Deriving classes can optionally override this function..
        }
        
        /// <summary>
        /// Resets the disabled-query flag so a new view model gets a fresh attempt at a query that
        /// failed before.
        /// </summary>
        public void Initialize(ViewModelBase viewModel)
        {
            _queryDisabled = false;
            ViewModel = viewModel;

            InitializeBinding();
        }
        
        /// <summary>
        /// Collects bindings of direct children; it descends further only through children with no
        /// bindings or with a binding that sets PreserveBindingContext, so other bindings own their
        /// subtrees. Children marked MviDoNotBindMarker are skipped with their whole subtree.
        /// </summary>
        private static void FindBindingsRecursive(GameObject go, BindingsDictionary allBindings)
        {
            for (var i = 0; i < go.transform.childCount; i++)
            {
                var child = go.transform.GetChild(i).gameObject;
                if (child.GetComponent<MviDoNotBindMarker>() != null)
                {
                    continue;
                }
                
                var bindings = child.GetComponents<MviBindingBase>();
                var preserveBindingContext = false;

                if (bindings == null || bindings.Length == 0)
                {
                    // No bindings instantiated on the gameobject, search for bindings deeper in the tree.
                    preserveBindingContext = true;
                }
                else
                {
                    // Initialize all bindings attached to the gameobject.
                    foreach (var binding in bindings)
                    {
                        Log.Trace(() => $"Found binding from {binding.gameObject.name}: [field {binding.FieldName}] [query {binding.Query}]");

                        // A null FieldName is stored under the empty key.
                        allBindings.Add(binding.FieldName ?? string.Empty, binding);

                        preserveBindingContext |= binding.PreserveBindingContext;
                    }
                }

                if (preserveBindingContext)
                {
                    FindBindingsRecursive(child, allBindings);
                }
            }
        }

        /// <summary>
        /// Initializes all bindings of given game object and any descendant objects, that do not hide the bindings behind <see cref="MviInstantiate"/>-binding.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="go">GameObject to initialize the bindings of.</param>
        /// <param name="includeCurrent">Include current game object</param>
        protected static void InitializeMviBindingBase(ViewModelBase viewModel, GameObject go, bool includeCurrent = false)
        {
            if (includeCurrent)
            {
                foreach (var component in go.GetComponents<MviBindingBase>())
                {
                    component.Initialize(viewModel);
                }
            }

            for (var i = 0; i < go.transform.childCount; i++)
            {
                var child = go.transform.GetChild(i);

                InitializeMviBindingBase(viewModel, child.gameObject);

                foreach (var component in child.GetComponents<MviBindingBase>())
                {
                    component.Initialize(viewModel);
                }
            }
        }

        protected BindingsDictionary FindBindingsOfChildren(GameObject go)
        {
            var allBindings = new BindingsDictionary();
            FindBindingsRecursive(go, allBindings);

            return allBindings;
        }

        protected virtual bool Boundable => !string.IsNullOrEmpty(FieldName) || !string.IsNullOrEmpty(Query);

        /// <summary>
        /// Old watches and the query callback are removed before the context changes; unwatching
        /// after assignment would target the wrong object and leave stale callbacks firing.
        /// </summary>
        public virtual void BindFromParent(object parent)
        {
            _queryDisabled = false;

            if (ViewModel != null)
            {
                if (BindingContext != null)
                {
                    ViewModel.Watcher.Unwatch(BindingContext, _lastFieldPathToken, this);
                }

                // Let's unwatch this binding from the query check callback
                ViewModel.Watcher.RemoveCheckCallback(UpdateQuery);
            }

            BindingContext = parent;

            // With no FieldName the parent itself is the value, and changes are picked up only
            // through the query check callback.
            if (string.IsNullOrEmpty(FieldName))
            {
                Log.Trace(() => $"Query binding {name}: path {FieldPath} item {parent}");

                // If there is no data binding, there may still be a query binding which uses the item as its source.
                BindValue(parent);

                if (ViewModel != null)
                {
                    // Once the new binding context has been set up, let's register this binding to be checked
                    // on the pipeline state changes for the query.
                    ViewModel.Watcher.AddCheckCallback(UpdateQuery);
                }
            }
            else
            {
                if (ViewModel == null)
                {
                    Log.Warn(() => $"ViewModel is null for {GetGameObjectPath(transform)}");
                    return;
                }

                _lastFieldPathToken = FieldName;

                // FieldName which is a multi-level path, requires that we resolve the binding context
                // by traversing the path and updating the binding context as we do.
                if (FieldName.Contains("."))
                {
                    MemberInfo[] _;
                    object resultItem;
                    // On failure resultItem is null, so Watch below is given a null context.
                    TryGetMembers(BindingContext, FieldName, out _, out resultItem);
                    BindingContext = resultItem;
                    _lastFieldPathToken = FieldName.Substring(FieldName.LastIndexOf('.') + 1);
                }

                try
                {
                    // Finally let's store the result value and have Changed event to fire for it
                    var value = ViewModel.Watcher.Watch(BindingContext, _lastFieldPathToken, this);
                    BindValue(value);
                    ChangeValue(null, value);
                }
                catch (Exception e)
                {
                    Log.Error(() => $"Binding failed for {GetType()} of {GetGameObjectPath(transform)}. The exception is: {e}");
                }
            }
        }
        
        /// <summary>
        /// This function is called by property and variable bindings to bind to the children of the binding they attached to. This will bind all of the immediate and lower level bindings with the binding context set by <see cref="fieldPath"/> and <see cref="item"/>.
        /// </summary>
        /// <param name="fieldPath">FieldPath <see cref="MviBindingBase.FieldPath"/> of the binding.</param>
        /// <param name="item">BindingContext of the binding.</param>
        public void BindChildren(string fieldPath, object item)
        {
            FieldPath = fieldPath;

            // Child bindings are found once and cached; objects added under this one later are not
            // picked up.
            if (bindings == null)
            {
                bindings = FindBindingsOfChildren(gameObject);
            }

            foreach (var key in bindings.Keys)
            {
                foreach (var b in bindings[key])
                {
                    b.BindFromParent(item);
                }
            }
        }

        /// <summary>
        /// Walks every path segment but the last through reflection, taking the first member of
        /// each name; the value is that of the object owning the final segment. It stops with a
        /// warning at a missing member or a null intermediate value.
        /// </summary>
        private bool TryGetMembers(object sourceItem, string fieldName, out MemberInfo[] members, out object resultItem)
        {
            var fieldPath = new FieldPath(fieldName);

            object item = sourceItem;

            for (var i =0; i < fieldPath.Count; i++)
            {
                if (i == fieldPath.Count - 1)
                {
                    // Last member.
                    resultItem = item;

                    // A null sourceItem for a single-segment path throws here instead of warning.
                    members = item.GetType().GetMember(fieldPath[i]);
                    if (members == null || members.Length == 0)
                    {
                        WarnForFieldNotFound(fieldName, sourceItem);
                    }

                    return true;
                }

                var member = item?.GetType().GetMember(fieldPath[i]);
                if (member == null || member.Length == 0)
                {
                    break;
                }

                item = member[0].GetValue(item);
                if (item == null)
                {
                    break;
                }
            }

            resultItem = null;
            members = null;

            WarnForFieldNotFound(fieldName, sourceItem);
            return false;
        }

        /// <summary>
        /// Mirrors the cleanup in BindFromParent so a destroyed binding leaves no watches or
        /// callbacks registered with the watcher.
        /// </summary>
        public virtual void OnDestroy()
        {
            if (ViewModel != null)
            {
                if (BindingContext != null)
                {
                    ViewModel.Watcher.Unwatch(BindingContext, _lastFieldPathToken, this);
                }

                // Let's unwatch this binding from the query check callback
                ViewModel.Watcher.RemoveCheckCallback(UpdateQuery);
            }
        }
        
        private void WarnForFieldNotFound(string path, object sourceItem)
        {
            var typeName = sourceItem == null ? "(null)" : sourceItem.GetType().FullName;

            var warning = path + " - " + typeName;
            if (_issuedBindingWarnings.Contains(warning))
            {
                return;
            }

            _issuedBindingWarnings.Add(warning);

            Log.Warn(() => $"Unable to find member {path} from {typeName}. Binding {GetType().Name} in GameObject {GetGameObjectPath(transform)}. (Further warnings for this member will be suppressed.)");
            Log.Trace(() => "The object as json is: " + JsonConvert.SerializeObject(sourceItem));

        }

        /// <summary>
        /// Builds a scene path such as "/Canvas/Panel/Button" for log messages.
        /// </summary>
        protected static string GetGameObjectPath(Transform current)
        {
            if (current.parent == null)
                return "/" + current.name;
            return GetGameObjectPath(current.parent) + "/" + current.name;
        }
    }
}
#pragma warning restore 1591
