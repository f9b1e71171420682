/*
 * Shows the details of one script in the generator window. The constructor checks the script's
 * member, and a missing member or an obsolete member, getter or setter produces a help box. For a
 * bound item with an invalid member, the help box also holds a popup of replacement members from
 * the owner type, filtered by script kind and by what the window already uses. ShowEditor then
 * adds the editor that matches the script's type. Picking a member in the popup rebinds the item,
 * refreshes the editor and moves the window's record of used members from the old choice to the
 * new one.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine.Events;
using UnityEngine.UIElements;
using App.Blackboard.Data;
using Connectors;
using Localization;
using Metadata;
using Reflection;
using LogicToolkit.Editors.Generator;
using LogicToolkit.ScriptGenerator.Core;

namespace Controls
{
    class ScriptDetailView : DetailViewBase<ScriptItem>
    {
        /// <summary>
        /// The editor now shown; ShowEditor replaces it and OnMemberChanged refreshes it.
        /// </summary>
        ScriptEditorPlaceholder editor;

        public ScriptDetailView(ScriptGeneratorWindow window, ScriptItem data) : base(window, data)
        {
            var script = data.Script;
            var member = data.Member;
            string message = null;
            var messageType = HelpBoxMessageType.None;
            bool memberInvalid = false;

            // Builds the obsolete text from table strings and a localized label, ending with the
            // given reason.
            string ObsoleteText(string reason) =>
                StringTable.GetString343() + L10n.Tr(StringTable.GetString513()) + StringTable.GetString514() + reason;

            // Gives Error only when there is a reason and the attribute marks use as an error;
            // every other case, including a null reason, is a warning.
            HelpBoxMessageType ObsoleteType(string reason, bool isError) =>
                reason != null && isError ? HelpBoxMessageType.Error : HelpBoxMessageType.Warning;

            if (member != null)
            {
                // An obsolete member invalidates the script on its own; the accessor checks below
                // run only when the member itself is not obsolete.
                if (GeneratorHelper.TryGetObsoleteInfo(member, out var reason, out var isError))
                {
                    memberInvalid = true;
                    message = ObsoleteText(reason);
                    messageType = ObsoleteType(reason, isError);
                }
                else if (member is PropertyDescriptor descriptor)
                {
                    // Which accessors matter depends on the script kind: a get script reads, a set
                    // script writes and a tween does both. An event script reads only for a
                    // UnityEvent property but reads and writes for any other property type. Other
                    // script kinds check neither accessor.
                    bool checkGetter = false;
                    bool checkSetter = false;

                    if (script is GetPropertyScript)
                    {
                        checkGetter = true;
                    }
                    else if (script is SetPropertyScript)
                    {
                        checkSetter = true;
                    }
                    else if (script is EventScript)
                    {
                        if (TypeExtensions.MatchesModel(typeof(UnityEventBase), descriptor.GetPropertyType()))
                        {
                            checkGetter = true;
                        }
                        else
                        {
                            checkGetter = true;
                            checkSetter = true;
                        }
                    }
                    else if (script is TweenScript)
                    {
                        checkGetter = true;
                        checkSetter = true;
                    }

                    if (checkGetter && GeneratorHelper.TryGetObsoleteInfo(descriptor.GetGetMethod(), out reason, out isError))
                    {
                        memberInvalid = true;
                        message = ObsoleteText(reason);
                        messageType = ObsoleteType(reason, isError);
                    }

                    // When both accessors are checked, the setter text is appended to any getter
                    // text after a separator, or after a lead-in string when the getter was fine.
                    if (checkSetter && GeneratorHelper.TryGetObsoleteInfo(descriptor.GetSetMethod(), out reason, out isError))
                    {
                        memberInvalid = true;
                        if (checkGetter)
                        {
                            if (message != null)
                                message += StringTable.GetString18();
                            else
                                message = StringTable.GetString0();
                        }

                        message += ObsoleteText(reason);
                        // A getter Error is kept; otherwise the setter decides. For example,
                        // getter Warning then setter Error gives Error, while getter Error then
                        // setter Warning stays Error.
                        if (!checkGetter || messageType != HelpBoxMessageType.Error)
                            messageType = ObsoleteType(reason, isError);
                    }
                }
            }
            else
            {
                // A script whose member did not resolve always gets an error that shows the
                // signature stored in the script.
                memberInvalid = true;
                message = StringTable.GetString343() + L10n.Tr(StringTable.GetString122()) + StringTable.GetString514()
                    + GeneratorHelper.GetMemberSignature(script.Member, GeneratorHelper.GetScriptType(script));
                messageType = HelpBoxMessageType.Error;
            }

            // Only a non-empty message creates a help box, and the popup below lives inside it.
            if (!string.IsNullOrEmpty(message))
            {
                var helpBox = new HelpBoxElement();
                helpBox.SetText(message);
                helpBox.SetMessageType(messageType);
                helpBox.AddToClassList(DetailViewHelpBoxClass);
                HeaderContainer.Add(helpBox);

                // Replacement choices are offered only for an invalid member on a bound item whose
                // owner type is known.
                if (memberInvalid && data is BoundScriptItem bound)
                {
                    // The bound member or, when there is none, the original Member.
                    var selected = bound.GetMember();
                    var ownerType = data.OwnerType;
                    if (ownerType != null)
                    {
                        var kind = GeneratorHelper.GetScriptType(script);
                        var candidates = new List<MemberInfoBase>();

                        // Plain values exclude generic types, obsolete members, delegates and
                        // UnityEvents.
                        bool IsPlainValue(MemberInfoBase candidate, ReflectedType valueType) =>
                            !valueType.IsGenericType()
                            && !candidate.HasCustomAttribute(typeof(ObsoleteAttribute), false)
                            && !TypeExtensions.MatchesModel(typeof(Delegate), valueType)
                            && !TypeExtensions.MatchesModel(typeof(UnityEventBase), valueType);

                        // A member the window already holds for this kind is hidden, except the
                        // one passed as current, so the present choice stays in the list.
                        bool IsAvailable(MemberInfoBase candidate, MemberInfoBase current) =>
                            ReferenceEquals(current, candidate) || !window.ContainsMember(candidate, kind);

                        bool IsObsolete(MemberInfoBase candidate) =>
                            candidate.HasCustomAttribute(typeof(ObsoleteAttribute), false);

                        switch (kind)
                        {
                            case ScriptType.Get:
                                foreach (FieldRecord field in ownerType.GetFields())
                                {
                                    if (IsPlainValue(field, field.FieldType) && IsAvailable(field, selected))
                                        candidates.Add(field);
                                }
                                foreach (PropertyDescriptor property in ownerType.GetProperties())
                                {
                                    if (IsPlainValue(property, property.GetPropertyType()) && IsAvailable(property, selected) && property.CanRead())
                                        candidates.Add(property);
                                }
                                break;

                            case ScriptType.Set:
                                foreach (FieldRecord field in ownerType.GetFields())
                                {
                                    // Get needs a readable member, Set a writable one; readonly
                                    // fields and constant (literal) fields are left out.
                                    if (IsPlainValue(field, field.FieldType) && IsAvailable(field, selected) && !field.IsInitOnly && !field.IsLiteral)
                                        candidates.Add(field);
                                }
                                foreach (PropertyDescriptor property in ownerType.GetProperties())
                                {
                                    if (IsPlainValue(property, property.GetPropertyType()) && IsAvailable(property, selected) && property.CanWrite())
                                        candidates.Add(property);
                                }
                                break;

                            // Constructors, methods and events test availability against
                            // boundMember, whereas fields and properties use selected, which falls
                            // back to Member.
                            case ScriptType.NewInstance:
                                foreach (MemberRecord constructor in ownerType.GetConstructors())
                                {
                                    if (!IsObsolete(constructor) && IsAvailable(constructor, bound.boundMember))
                                        candidates.Add(constructor);
                                }
                                break;

                            case ScriptType.Invoke:
                                foreach (PropertyAccessor method in ownerType.GetMethods())
                                {
                                    if (!method.HasGenericParameters() && !IsObsolete(method) && IsAvailable(method, bound.boundMember))
                                        candidates.Add(method);
                                }
                                break;

                            // Event targets need a delegate type that GetEventDelegateType
                            // resolves and IsSimpleVoidDelegate accepts. Eligible targets are
                            // writable fields, readable UnityEvent properties, other properties
                            // that are both readable and writable, and declared events.
                            case ScriptType.Event:
                                foreach (FieldRecord field in ownerType.GetFields())
                                {
                                    if (IsObsolete(field))
                                        continue;
                                    var delegateType = GeneratorHelper.GetEventDelegateType(field.FieldType);
                                    if (delegateType == null || !GeneratorHelper.IsSimpleVoidDelegate(delegateType))
                                        continue;
                                    if (IsAvailable(field, selected) && !field.IsInitOnly && !field.IsLiteral)
                                        candidates.Add(field);
                                }
                                foreach (PropertyDescriptor property in ownerType.GetProperties())
                                {
                                    if (IsObsolete(property))
                                        continue;
                                    var delegateType = GeneratorHelper.GetEventDelegateType(property.GetPropertyType());
                                    if (delegateType == null || !GeneratorHelper.IsSimpleVoidDelegate(delegateType))
                                        continue;
                                    var accessible = TypeExtensions.MatchesModel(typeof(UnityEventBase), property.GetPropertyType())
                                        ? property.CanRead()
                                        : property.CanRead() && property.CanWrite();
                                    if (accessible && IsAvailable(property, selected))
                                        candidates.Add(property);
                                }
                                foreach (EventRecord evt in ownerType.GetEvents())
                                {
                                    if (IsObsolete(evt))
                                        continue;
                                    var handlerType = evt.EventHandlerType;
                                    if (handlerType == null || !GeneratorHelper.IsSimpleVoidDelegate(handlerType))
                                        continue;
                                    if (IsAvailable(evt, bound.boundMember))
                                        candidates.Add(evt);
                                }
                                break;

                            // Tweening needs a writable member whose type has interpolators;
                            // properties must also be readable.
                            case ScriptType.Tween:
                                foreach (FieldRecord field in ownerType.GetFields())
                                {
                                    if (IsPlainValue(field, field.FieldType) && IsAvailable(field, selected)
                                        && !field.IsInitOnly && !field.IsLiteral && GeneratorHelper.HasInterpolators(field.FieldType))
                                        candidates.Add(field);
                                }
                                foreach (PropertyDescriptor property in ownerType.GetProperties())
                                {
                                    if (IsPlainValue(property, property.GetPropertyType()) && IsAvailable(property, selected)
                                        && property.CanWrite() && property.CanRead() && GeneratorHelper.HasInterpolators(property.GetPropertyType()))
                                        candidates.Add(property);
                                }
                                break;

                            // Await offers only non-generic, non-obsolete methods that
                            // IsAsyncMethod accepts.
                            case ScriptType.Await:
                                foreach (PropertyAccessor method in ownerType.GetMethods())
                                {
                                    if (!method.HasGenericParameters() && !IsObsolete(method) && GeneratorHelper.IsAsyncMethod(method)
                                        && IsAvailable(method, bound.boundMember))
                                        candidates.Add(method);
                                }
                                break;
                        }

                        // The starting index is -1 when boundMember is null or not among the
                        // candidates. The first formatter shows the item's name for a null value,
                        // and both formatters show the member's signature for this kind.
                        var popup = new PopupField<MemberInfoBase>(
                            L10n.Tr(StringTable.GetString516()),
                            candidates,
                            candidates.IndexOf(bound.boundMember),
                            m => m == null ? data.Name : GeneratorHelper.GetScriptSignature(m, kind),
                            m => GeneratorHelper.GetScriptSignature(m, kind));
                        popup.RegisterValueChangedCallback(OnMemberChanged);
                        helpBox.Add(popup);
                    }
                }
            }

            // The editor is added whether or not a help box was shown.
            ShowEditor(data);
        }

        /// <summary>
        /// Clears any previous editor first, then picks one by script type. Get, set, new-instance
        /// and invoke scripts have editors; any other type leaves the pane without one.
        /// </summary>
        void ShowEditor(ScriptItem item)
        {
            if (editor != null)
            {
                editor.RemoveFromHierarchy();
                editor = null;
            }

            var script = item.Script;
            if (script is GetPropertyScript)
            {
                editor = new GetPropertyEditor(item);
            }
            else if (script is SetPropertyScript)
            {
                editor = new SetPropertyEditor(item);
            }
            else if (script is NewInstanceScript)
            {
                editor = new NewInstanceScriptField(item);
            }
            else if (script is InvokeMethodScript)
            {
                editor = new InvokeMethodEditor(item);
            }

            if (editor != null)
            {
                Add(editor);
            }
        }

        void OnMemberChanged(ChangeEvent<MemberInfoBase> evt)
        {
            var member = evt.newValue;
            if (Item is BoundScriptItem bound)
            {
                var previous = bound.boundMember;
                // Re-selecting the same member does nothing.
                if (!ReferenceEquals(previous, member))
                {
                    bound.boundMember = member;
                    editor?.Refresh();

                    var kind = GeneratorHelper.GetScriptType(bound.Script);
                    // Keeps the window's record of used members in step, so later IsAvailable
                    // checks see the old member as free and the new one as taken.
                    if (previous != null)
                    {
                        Window.RemoveMember(previous, kind);
                    }
                    Window.AddMember(member, kind);
                }
            }
        }
    }
}
