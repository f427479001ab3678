/*
 * Drives the re-check of the view model's watcher: Bind initializes and binds the descendant
 * bindings, then Update calls the watcher's Check whenever a refresh is due. A refresh is due
 * either on a frame or millisecond interval or after a subscribed command pipeline raises an
 * event. An event only sets a pending flag, so several events between frames still lead to a
 * single check. The With...Updates methods return the controller so calls can be chained. The
 * pipeline ones switch interval polling off unless WithIntervalUpdates ran first, and each one
 * queues an unsubscribe step that OnDestroy runs.
 */
using System;
using Brivatec.Sdk;
using QuareTor.Sdk.Logging;
using UnityEngine;

#pragma warning disable 1591

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    public class MviController : MviBindingBase
    {
        /// <summary>
        /// Starts with an empty handler so OnDestroy can invoke it even when no pipeline was
        /// subscribed; each pipeline With...Updates method appends its own unsubscribe step.
        /// </summary>
        private event Action _onCleanUp = () => { };
        private IntervalUpdateUnit IntervalUnit = IntervalUpdateUnit.Milliseconds;
        private int UpdateInterval = 1000;
        /// <summary>
        /// int.MinValue makes the first interval check due at once, because every frame count or
        /// millisecond time is at least this value.
        /// </summary>
        private int _nextUpdateAt = int.MinValue;
        private bool _updateFromPipeline = false;
        private bool _forceUpdateOnIntervals = false;
        public LogLevel LogLevel = LogLevel.Warn;

        private bool _updatePending = false;

        private void Awake()
        {
            // Log is the static logger shared with every MviBindingBase, so this level applies to
            // all bindings, not only to this controller.
            Log.SetLogLevel(LogLevel);
        }

        public MviController Bind(ViewModelBase viewModel)
        {
            ViewModel = viewModel;

            // Only descendants are initialized because includeCurrent is false; the controller
            // sets its own ViewModel directly and never runs Initialize on itself.
            InitializeMviBindingBase(viewModel, gameObject);
            // With an empty path and the view model itself as context, top-level FieldNames
            // resolve against the view model's members.
            BindChildren(string.Empty, viewModel);

            return this;
        }

        public MviController WithUpdatesAfterCommands(CommandPipeline pipeline)
        {
            // Pipeline updates replace interval polling unless WithIntervalUpdates was called
            // earlier; calling it afterwards also restores polling, because it overwrites
            // IntervalUnit.
            if (!_forceUpdateOnIntervals)
            {
                IntervalUnit = IntervalUpdateUnit.None;    
            }
            
            _updateFromPipeline = true;
            pipeline.OnCommandExecuted += CommandExecuted;

            _onCleanUp += () => pipeline.OnCommandExecuted -= CommandExecuted;

            return this;
        }
        
        public MviController WithUpdatesAfterSharedMessages(CommandPipeline pipeline)
        {
            if (!_forceUpdateOnIntervals)
            {
                IntervalUnit = IntervalUpdateUnit.None;    
            }
            
            _updateFromPipeline = true;
            pipeline.OnSharedMessage += SharedMessageReceived;

            _onCleanUp += () => pipeline.OnSharedMessage -= SharedMessageReceived;

            return this;
        }

        public MviController WithUpdatesAfterSharedCommands(CommandPipeline pipeline)
        {
            if (!_forceUpdateOnIntervals)
            {
                IntervalUnit = IntervalUpdateUnit.None;    
            }
            
            _updateFromPipeline = true;
            pipeline.OnSharedCommandExecuted += SharedCommandReceived;

            _onCleanUp += () => pipeline.OnSharedCommandExecuted -= SharedCommandReceived;

            return this;
        }

        public MviController WithUpdatesAfterSharedCommands(CommandPipeline pipeline, SharedModel sharedModel)
        {
            // This will skip all interval check cycles until a shared command has been received
            if (!_forceUpdateOnIntervals)
            {
                IntervalUnit = IntervalUpdateUnit.None;    
            }

            // MVI controller is now checking state changes upon Shared Command events (only) for the exact shared model:
            _updateFromPipeline = true;
            pipeline.RegisterOnSharedCommandExecuted(sharedModel, SharedCommandReceived);

            _onCleanUp += () => pipeline.UnregisterOnSharedCommandExecuted(sharedModel, SharedCommandReceived);

            return this;
        }

        public MviController WithIntervalUpdates(IntervalUpdateUnit unit, int intervalAmount)
        {
            // This flag stops later pipeline subscriptions from switching the unit to None, so
            // interval and pipeline triggers both stay active.
            _forceUpdateOnIntervals = true;
            IntervalUnit = unit;
            UpdateInterval = intervalAmount;
            return this;
        }

        /// <summary>
        /// Pipeline callbacks only flag an update; the watcher check itself runs in Update.
        /// </summary>
        private void SharedMessageReceived(Guid brokerId, long sequence, Guid senderId, ISharedMessage message)
        {
            _updatePending = true;
        }

        private void SharedCommandReceived(Guid senderId, ISharedCommand sharedCommand)
        {
            _updatePending = true;
        }

        private void CommandExecuted(ModelCommand command)
        {
            _updatePending = true;
        }

        protected override void Changed(object oldValue, object newValue)
        {
        }

        public void Update()
        {
            if (ViewModel == null)
            {
                return;
            }

            // Stays 0 for the None unit, so the next-due time works out to UpdateInterval, a value
            // the None case never reads.
            var now = 0;
                
            switch (IntervalUnit)
            {
                case IntervalUpdateUnit.None:
                    // With no interval, only pipeline events can trigger a check; if no pipeline
                    // was subscribed, the controller never checks.
                    if (!_updateFromPipeline)
                    {
                        return;
                    }

                    break;
                case IntervalUpdateUnit.Frames:
                    // Skip update if the time hasn't come for the next update yet.
                    now = Time.frameCount;
                    // OR-ing keeps any update already flagged by a pipeline event.
                    _updatePending |= now >= _nextUpdateAt;
                    break;
                case IntervalUpdateUnit.Milliseconds:
                    // Skip update if the time hasn't come for the next update yet.
                    now = (int) (Time.time * 1000);
                    _updatePending |= now >= _nextUpdateAt;
                    break;
            }

            if (!_updatePending)
            {
                return;
            }

            // Set the next check time. If the check is triggered late, delay the next check to remain correctly on the interval.
            _nextUpdateAt = now - now % UpdateInterval + UpdateInterval;

            // The next due time above is rounded up to the following multiple of UpdateInterval:
            // with 1000 ms and now = 2350 it becomes 2350 - 350 + 1000 = 3000, so a late check
            // does not shift the later ones.
            try
            {
                ViewModel.Watcher.Check();
            }
            catch (Exception e)
            {
                // The throw skips the reset below, so _updatePending stays set and the next Update
                // tries the check again.
                throw new Exception("Binding update failed for " + GetGameObjectPath(transform), e);
            }
            
            _updatePending = false;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Runs the queued pipeline unsubscribe steps after the base has removed this binding's
            // own watch and check callback.
            _onCleanUp();
        }
    }
}
#pragma warning restore 1591
