/*
 * Runs one behavior tree node made of a main component plus optional decorator and service lists,
 * each entry gated by its own enabled flag. BeginExecution activates decorators, marks them as
 * entered and asks the evaluate-mode ones whether the node may start. A refusal yields a status
 * folded from Failure and fires abort notifications; otherwise the node becomes active and reports
 * Running. OnExecute then runs the main component, lets loop-check decorators restart it, and
 * folds the finished result through result-change decorators. Activation toggles services and the
 * main component, UpdateServices ticks them, and pause requests are forwarded to every component.
 */
using System;
using System.Collections.Generic;
using Core;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit.BehaviorTrees
{
    [Serializable]
    [MenuName("")]
    [FieldGroup(GroupName, "_Component", true, new string[] { "_Decorators", "_Services" })]
    [AssetGuid("")]
    internal sealed class BehaviorTreeNode : ActivatableNode, ITaskExecutor, IPauseReceiver
    {
        // Constant used as the group name in the class's FieldGroup attribute.
        public const string                                    GroupName           = "Behavior Trees";
        // Input port through which this node hangs under its parent; its type accepts only
        // BehaviorTreeWire connections.
        [SerializeField]
        private      InputBehaviorTreePort                     _ParentPort         = new InputBehaviorTreePort();
        // Main component, restricted by the attributes to task, action, event or evaluate
        // components and their extended variants; OnExecute fails unless the held reference
        // implements ITaskExecutor.
        [SerializeField]
        [AllowedTypes(typeof(TaskComponent), typeof(ActionComponent), typeof(EventComponent), typeof(EvaluateComponent))]
        [ExtendedTypes(typeof(TaskExtendedActionComponent), typeof(BehaviorTreeExtendedEventComponent), typeof(TaskExtendedEvaluateComponent))]
        private      NodeComponentData                         _Component          = new NodeComponentData();
        // Each entry's enabled flag decides whether it is activated and consulted. Order matters:
        // abort checks stop at the first entry that ends the chain, loop checks stop at the first
        // true, and result changes are applied in list order.
        [SerializeField]
        [AllowedTypes(typeof(Decorator), typeof(EvaluateComponent))]
        [ExtendedTypes(typeof(DecoratorExtendedEvaluateComponent))]
        private      List<NodeComponentData>                   _Decorators         = new List<NodeComponentData>();
        // Services are ticked by UpdateServices in list order; composite components are excluded
        // by the attribute.
        [SerializeField]
        [AllowedTypes(typeof(TaskComponent), typeof(ActionComponent), typeof(EvaluateComponent), typeof(ServiceComponent))]
        [DisallowedTypes(typeof(CompositeComponent))]
        [ExtendedTypes(typeof(ServiceExtendedTaskComponent), typeof(ServiceExtendedActionComponent), typeof(ServiceExtendedEvaluateComponent))]
        private      List<NodeComponentData>                   _Services           = new List<NodeComponentData>();
        // These return the serialized field names through nameof, so lookups by name stay in step
        // if a field is renamed.
        internal static string GetParentPortFieldName() => nameof(_ParentPort);
        internal static string GetComponentFieldName() => nameof(_Component);
        internal static string GetDecoratorsFieldName() => nameof(_Decorators);
        internal static string GetServicesFieldName() => nameof(_Services);
        internal     BehaviorTreeRunner                        treeContext;

        // Properties

        internal static string GetLabel() => StringTable.GetString120();

        // Label, description, help link and icon path are all fetched from StringTable.
        internal static string GetDescription() => StringTable.GetString100();

        internal static string GetHelpUrl() => StringTable.GetString121();

        internal static string GetIconPath() => StringTable.GetString122();

        internal bool IsComponentEnabled() => _Component.IsEnabled();

        // Methods

        internal NodeComponent GetComponent()
        {
            // The held reference may be null or any of the allowed component types, so callers
            // cast and check it.
            return _Component.GetManagedReference();
        }

        // Starts the node: activate enabled decorators, mark abortable ones as entered through
        // AddCompletedHandler(true), then run the abort chain with AbortFlags.None as the mask. On
        // refusal the status is folded from Failure through result-change decorators, so one that
        // inverts its input turns the refusal into Success; the entered marks are cleared,
        // decorators deactivated, abort receivers told, and IsActive is never set.
        internal TaskStatus BeginExecution()
        {
            EnableDecorators(true);

            BeginDecoratorEvaluation();

            bool result;
            // Blocks only when the chain actually started (result true) and its Result is false;
            // with no participating decorator result stays false and the node starts.
            if (!CheckDecoratorAborts(AbortFlags.None, out result) &&
                result)
            {
                var betterStatus = EvaluateDecorators(TaskStatus.Failure);
                EndDecoratorEvaluation();
                EnableDecorators(false);
                NotifyAbortReceivers();

                return betterStatus;
            }

            // Decorators are left entered here, so they stay in evaluation for the whole run.
            IsActive = true;
            return TaskStatus.Running;
        }

        // Re-runs the abort chain over decorators whose flags include every bit of
        // AbortFlags.Self; a false result folds Failure through the decorators, while Running
        // means no abort.
        internal TaskStatus CheckAbort()
        {
            bool result;
            if (!CheckDecoratorAborts(AbortFlags.Self, out result) && result)
                return EvaluateDecorators(TaskStatus.Failure);

            return TaskStatus.Running;
        }

        // Services and the main component are turned on here; decorators are not, since
        // BeginExecution and the evaluation loops manage their activity.
        protected override void OnActivated()
        {
            base.OnActivated();

            for (var i = 0; i < _Services.Count; i++)
            {
                var nodeDecorator = _Services[i];
                if (!nodeDecorator.IsEnabled())
                    continue;

                var decorator = nodeDecorator.GetManagedReference();
                var service = decorator as IActivatable;
                if (service != null)
                    service.IsActive = true;
            }

            // The main component is enabled after the services; OnDeactivated turns things off in
            // the reverse order: main component, then decorators, then services.
            EnableExecutiveComponent(true);
        }

        // Only enabled IActivatable decorators get the new value; disabled entries are left
        // untouched, unlike the loops that deactivate them.
        private void EnableDecorators(bool b)
        {
            for (var i = 0; i < _Decorators.Count; i++)
            {
                var nodeDecorator = _Decorators[i];
                if (!nodeDecorator.IsEnabled())
                    continue;

                var decorator = nodeDecorator.GetManagedReference() as IActivatable;
                if (decorator != null)
                    decorator.IsActive = b;
            }
        }

        // Toggles the main component without consulting its enabled flag, if it implements
        // IActivatable.
        private void EnableExecutiveComponent(bool b)
        {
            var service = _Component.GetManagedReference() as IActivatable;
            if (service != null)
                service.IsActive = b;
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            EnableExecutiveComponent(false);

            EnableDecorators(false);

            for (var i = 0; i < _Services.Count; i++)
            {
                var nodeDecorator = _Services[i];
                if (!nodeDecorator.IsEnabled())
                    continue;

                var decorator = nodeDecorator.GetManagedReference();
                var service = decorator as IActivatable;
                if (service != null)
                    service.IsActive = false;
            }
        }

        /// <summary>
        /// Returns better status based on status parameter
        /// </summary>
        private TaskStatus EvaluateDecorators(TaskStatus status)
        {
            // Running passes through untouched, so an unfinished child never has its result
            // rewritten.
            if (status == TaskStatus.Running)
                return TaskStatus.Running;

            // The fold starts from the incoming status as a bool. Example: Failure with two
            // enabled IValueCheck decorators, the first negating its input and the second passing
            // it on, goes false to true to true, so Success is returned.
            var isSuccessfull = status == TaskStatus.Success;

            for (var i = 0; i < _Decorators.Count; i++)
            {
                var nodeDecorator = _Decorators[i];

                var component = nodeDecorator.GetManagedReference();

                // Each pass also syncs activity: enabled decorators are activated, disabled ones
                // deactivated and skipped before they can change the result.
                if (nodeDecorator.IsEnabled())
                {
                    var activatableDecorator = component as IActivatable;
                    if (activatableDecorator != null) 
                        activatableDecorator.IsActive = true;
                }
                else
                {
                    var activatableDecorator = component as IActivatable;
                    if (activatableDecorator != null)
                        activatableDecorator.IsActive = false;
                    continue;
                }

                var resultChangeEvaluator = component as IValueCheck;
                if (resultChangeEvaluator != null)
                    isSuccessfull = resultChangeEvaluator.AddCompletedHandler(isSuccessfull);
            }

            return isSuccessfull ? TaskStatus.Success : TaskStatus.Failure;
        }

        // Forwards start to SetStatus only when the main component is a SingleCompositeBase; any
        // other component ignores the call.
        public void NotifyCompositeAbort(bool start)
        {
            var exe = _Component.GetManagedReference() as SingleCompositeBase;
            exe?.SetStatus(start);
        }

        // Calls AddCompletedHandler(true) on every enabled IAbortableEvaluator decorator inside a
        // PooledScope acquired for this node; EndDecoratorEvaluation is the matching call with
        // false.
        internal void BeginDecoratorEvaluation()
        {
            using (PooledScope<Node>.Acquire(this))
            for (var i = 0; i < _Decorators.Count; i++)
            {
                var nodeDecorator = _Decorators[i];
                if (!nodeDecorator.IsEnabled())
                    continue;

                var evaluator = nodeDecorator.GetManagedReference() as IAbortableEvaluator;
                if (evaluator == null)
                    continue;

                evaluator.AddCompletedHandler(true);
            }
        }

        internal void EndDecoratorEvaluation()
        {
            for (var i = 0; i < _Decorators.Count; i++)
            {
                var nodeDecorator = _Decorators[i];
                if (!nodeDecorator.IsEnabled())
                    continue;

                var evaluator = nodeDecorator.GetManagedReference() as IAbortableEvaluator;
                if (evaluator == null)
                    continue;

                evaluator.AddCompletedHandler(false);
            }
        }

        /// <summary>
        /// Evaluates the decorators whose abort flags match the given flags
        /// </summary>
        internal bool CheckDecoratorAborts(AbortFlags other, out bool maxEnabled)
        {
            IActivatable activatableDecorator;
            ConditionChain @return = new ConditionChain();

            // Read once before the loop; enabled decorators are activated only while this node
            // itself is active.
            var parentActive = IsActive;
            for (int i = 0; i < _Decorators.Count; i++)
            {
                var nodeDecorator = _Decorators[i];

                var decorator = nodeDecorator.GetManagedReference();

                var abortable = decorator as IAbortableEvaluator;
                var extendedEvaluator = decorator as DecoratorExtendedEvaluateComponent;
                // Only abortable evaluators take part, and an extended evaluate component counts
                // only in Evaluate mode; LoopCheck-mode ones are left to OnExecute.
                if (abortable == null ||
                    (extendedEvaluator != null && extendedEvaluator.GetMode() != DecoratorMode.Evaluate))
                    continue;

                if (nodeDecorator.IsEnabled())
                {
                    if (parentActive)
                    {
                        activatableDecorator = decorator as IActivatable;
                        if (activatableDecorator != null)
                            activatableDecorator.IsActive = true;
                    }

                    // Enabled entries are marked entered before the flag test, so ones whose flags
                    // do not match still stay entered; disabled ones are deactivated, marked not
                    // entered and skipped.
                    abortable.AddCompletedHandler(true);
                }
                else
                {
                    activatableDecorator = decorator as IActivatable;
                    if (activatableDecorator != null)
                        activatableDecorator.IsActive = false;

                    abortable.AddCompletedHandler(false);
                    continue;
                }

                // The mask test keeps decorators whose flags contain every bit of other: with
                // other as Self, flags containing Self pass and flags lacking it are skipped.
                if ((abortable.Check() & other) != other)
                    continue;

                // Accumulate returning true ends the scan early, leaving later decorators
                // unvisited and unmarked.
                if (@return.Accumulate(abortable))
                    break;
            }

            // maxEnabled reports whether any decorator reached the chain; callers treat a false
            // Result as blocking only when this is true.
            maxEnabled = @return.HasStarted;
            return @return.Result;
        }

        // Calls OnAbort on each decorator, then on the main component, that is non-null, enabled,
        // implements IAbortReceiver, and is either not IActivatable or currently active.
        internal void NotifyAbortReceivers()
        {
            IAbortReceiver receiver;
            NodeComponent component;
            IActivatable activatable;
            using (PooledScope<Node>.Acquire(this))
            {
                for (var i = 0; i < _Decorators.Count; i++)
                {
                    var nodeDecorator = _Decorators[i];
                    component = nodeDecorator.GetManagedReference();
                    if (component == null || !nodeDecorator.IsEnabled() || ((activatable = component as IActivatable) != null && !activatable.IsActive))
                        continue;

                    receiver = component as IAbortReceiver;
                    if (receiver != null)
                        receiver.OnAbort();
                }

                var service = _Component.GetManagedReference();
                // A filtered-out main component returns straight away; the decorators have already
                // been notified by then.
                if (service == null || !_Component.IsEnabled() || ((activatable = service as IActivatable) != null && !activatable.IsActive))
                    return;

                receiver = service as IAbortReceiver;
                if (receiver != null)
                    receiver.OnAbort();
            }
        }

        // Ticks services in list order, syncing each one's activity with its enabled flag as it
        // goes, then ticks the main component if it is an IUpdateReceiver.
        internal void UpdateServices()
        {
            using (PooledScope<Node>.Acquire(this))
            {
                for (var i = 0; i < _Services.Count; i++)
                {
                    var nodeDecorator = _Services[i];
                    var component = nodeDecorator.GetManagedReference();
                    IActivatable activatable;
                    if (nodeDecorator.IsEnabled())
                    {
                        activatable = component as IActivatable;
                        if (activatable != null)
                            activatable.IsActive = true;
                    }
                    else
                    {
                        activatable = component as IActivatable;
                        if (activatable != null)
                            activatable.IsActive = false;
                        continue;
                    }

                    // IUpdateReceiver wins over IActionHandler: a service implementing both is
                    // only updated, because of the continue.
                    var updateable = component as IUpdateReceiver;
                    if (updateable != null)
                    {
                        // Each call runs under a PooledScope for that component and through
                        // SafeInvoke.
                        using (PooledScope<NodeComponent>.Acquire(component))
                            SafeInvokeExtensions.SafeInvoke(updateable);
                        continue;
                    }

                    var handler = component as IActionHandler;
                    if (handler != null)
                        using (PooledScope<NodeComponent>.Acquire(component))
                            SafeInvokeExtensions.SafeInvoke(handler);
                }

                // The main component is ticked without checking _Component.IsEnabled().
                var service = _Component.GetManagedReference();
                var runabble = service as IUpdateReceiver;
                if (runabble != null)
                    using (PooledScope<NodeComponent>.Acquire(service))
                        SafeInvokeExtensions.SafeInvoke(runabble);
            }
        }

        // A main component that is not an ITaskExecutor yields Failure at once, before any
        // decorator is touched.
        public TaskStatus OnExecute()
        {
            using (PooledScope<Node>.Acquire(this))
            {
                // Execute executed component first
                var component = _Component.GetManagedReference();
                var executable = component as ITaskExecutor;
                if (executable == null)
                    return TaskStatus.Failure;
                TaskStatus processResult;
                using (PooledScope<NodeComponent>.Acquire(component))
                {
                    // Running returns before any decorator is touched, so loop checks and result
                    // changes only ever see finished results.
                    processResult = SafeInvokeExtensions.SafeInvoke(executable);
                    // Not child task complete stop process based upon running status
                    if (processResult == TaskStatus.Running)
                        return TaskStatus.Running;
                }

                // After a finished result, enabled decorators are activated and disabled ones
                // deactivated, and the first IConditionCheck returning true triggers another
                // iteration; extended evaluate components join only in LoopCheck mode.
                var hasAbortedAfterExecution = false;
                for (int i = 0; i < _Decorators.Count; i++)
                {
                    var nodeDecorator = _Decorators[i];
                    var decorator = nodeDecorator.GetManagedReference();

                    if (nodeDecorator.IsEnabled())
                    {
                        var activatableDecorator = decorator as IActivatable;
                        if (activatableDecorator != null)
                            activatableDecorator.IsActive = true;
                    }
                    else
                    {
                        var activatableDecorator = decorator as IActivatable;
                        if (activatableDecorator != null)
                            activatableDecorator.IsActive = false;
                        continue;
                    }

                    var loopCheckEvaluator = decorator as IConditionCheck;
                    var decoratorExtendedEvaluateComponent = decorator as DecoratorExtendedEvaluateComponent;
                    if (loopCheckEvaluator == null || (decoratorExtendedEvaluateComponent != null && decoratorExtendedEvaluateComponent.GetMode() != DecoratorMode.LoopCheck))
                        continue;

                    using (PooledScope<NodeComponent>.Acquire(decorator))
                        if (loopCheckEvaluator.Check())
                        {
                            hasAbortedAfterExecution = true;
                            break;
                        }
                }

                // The main component's IsActive is cycled off and on, and Running keeps the parent
                // calling. Example: the component returns Success and a LoopCheckDecorator's
                // OnNext returns true, so the node reports Running and runs the component again on
                // the next call; once OnNext returns false, Success is folded through the
                // result-change decorators.
                if (hasAbortedAfterExecution)
                {
                    EnableExecutiveComponent(false);
                    EnableExecutiveComponent(true);
                    return TaskStatus.Running;
                }

                return EvaluateDecorators(processResult);
            }
        }

        // Forwards the pause state to the main component, every decorator, then every service,
        // ignoring enabled flags; each receiver is called through SafeInvoke.
        void IPauseReceiver.OnPause(bool b)
        {
            var receiver = _Component.GetManagedReference() as IPauseReceiver;
            if (receiver != null)
                SafeInvokeExtensions.SafeInvoke(receiver, b);

            PauseDecorators(b);

            for (var i = 0; i < _Services.Count; i++)
            {
                receiver  = _Services[i].GetManagedReference() as IPauseReceiver;

                if (receiver != null)
                    SafeInvokeExtensions.SafeInvoke(receiver, b);
            }
        }

        // Also callable on its own to pause or resume only the decorators.
        internal void PauseDecorators(bool b)
        {
            for (var i = 0; i < _Decorators.Count; i++)
            {
                var receiver = _Decorators[i].GetManagedReference() as IPauseReceiver;
                if (receiver != null)
                    SafeInvokeExtensions.SafeInvoke(receiver, b);
            }
        }
    }
}
