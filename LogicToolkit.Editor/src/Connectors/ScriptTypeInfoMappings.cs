/*
 * Models the checkable tree of scripts shown by the generator window. ScriptGroupItem keeps no
 * enabled or info state of its own: enabling, applying and the enabled and info summaries all
 * recurse into children whose data is a ScriptGroupItem, so a group's answer is built from its
 * leaves. ScriptItem leaves keep an IsEnabled flag. BoundScriptItem writes changes back to its
 * generated script on Apply, and CallbackScriptItem hands itself to a save callback.
 * MemberScriptItem and DefaultIconItem are non-searchable grouping nodes whose icons are chosen
 * lazily.
 */
using System;
using UnityEngine;
using Controls;
using Metadata;
using Reflection;
using LogicToolkit.Editors.Generator;
using LogicToolkit.ScriptGenerator.Core;

namespace Connectors
{
    class ScriptGroupItem : TreeItemModel
    {
        public ScriptGroupItem(string name) : base(name)
        {
        }

        /// <summary>
        /// Children whose data is not a ScriptGroupItem are skipped, here and in the other
        /// recursive methods.
        /// </summary>
        public virtual void SetEnabled(bool toggle)
        {
            foreach (var item in children)
            {
                if (item.data is ScriptGroupItem info)
                {
                    info.SetEnabled(toggle);
                }
            }
        }

        public virtual void Apply()
        {
            foreach (var item in children)
            {
                if (item.data is ScriptGroupItem info)
                {
                    info.Apply();
                }
            }
        }

        /// <summary>
        /// Returns All when every checkable child is All, None when no checkable child is anything
        /// but None, and Mixed otherwise; for example, children All and None give Mixed. A group
        /// with no checkable children counts as None.
        /// </summary>
        public virtual EnabledState ComputeEnabledState()
        {
            var state = EnabledState.All;
            var allDisabled = true;
            foreach (var item in children)
            {
                if (item.data is ScriptGroupItem info)
                {
                    if (info.ComputeEnabledState() != EnabledState.None)
                    {
                        allDisabled = false;
                    }

                    if (info.ComputeEnabledState() != EnabledState.All)
                    {
                        state = EnabledState.Mixed;
                    }
                }
            }

            if (allDisabled)
                state = EnabledState.None;

            return state;
        }

        /// <summary>
        /// Children reporting New are counted as Update, and any other child state marks the group
        /// as not wholly new. The result is the largest child state by the enum's order, or New
        /// when every checkable child was New; New is also returned when there are children but
        /// none is checkable. A childless group reports None.
        /// </summary>
        public virtual InfoState ComputeInfoState()
        {
            var state = InfoState.None;
            if (children.Count > 0)
            {
                var usable = true;
                foreach (var item in children)
                {
                    if (item.data is ScriptGroupItem info)
                    {
                        var infoState = info.ComputeInfoState();
                        if (infoState == InfoState.New) infoState = InfoState.Update;
                        else
                            usable = false;
                        if (state < infoState)
                        {
                            state = infoState;
                        }
                    }
                }

                if (usable)
                    state = InfoState.New;
            }
            return state;
        }
    }

    /// <summary>
    /// Leaf node for a single script. Its enabled state is just IsEnabled, so it never reports
    /// Mixed, and SetEnabled does not recurse.
    /// </summary>
    class ScriptItem : ScriptGroupItem
    {
        public ScriptFile Generator;
        public ScriptBase Script;
        public ReflectedType OwnerType;
        public MemberInfoBase Member;
        public bool IsEnabled = true;

        public ScriptItem(string name) : base(name)
        {
        }

        public virtual MemberInfoBase GetMember() => Member;

        public override EnabledState ComputeEnabledState() => IsEnabled ? EnabledState.All : EnabledState.None;

        public override void SetEnabled(bool toggle)
        {
            IsEnabled = toggle;
        }
    }

    class BoundScriptItem : ScriptItem
    {
        /// <summary>
        /// Fixed at construction and returned as-is by ComputeInfoState, which ignores children.
        /// </summary>
        readonly InfoState infoState;
        public MemberInfoBase boundMember;

        public BoundScriptItem(string name, InfoState state) : base(name)
        {
            infoState = state;
        }

        public override InfoState ComputeInfoState() => infoState;

        /// <summary>
        /// A member picked in the detail view overrides the originally resolved Member.
        /// </summary>
        public override MemberInfoBase GetMember() => boundMember ?? base.GetMember();

        /// <summary>
        /// A disabled item removes its script from the generator. Otherwise the member identifier
        /// is replaced by a newly bound member or, under a parent showing info, refreshed from
        /// Member. The rename step below still runs afterwards in every case.
        /// </summary>
        public override void Apply()
        {
            if (!IsEnabled)
            {
                Generator.RemoveScript(Script);
            }
            else if (boundMember != null)
            {
                Script.Member = GeneratorHelper.GetMemberIdentifier(boundMember);
            }
            else if (parent is MemberScriptItem owner && owner.ShowInfo)
            {
                Script.Member = GeneratorHelper.GetMemberIdentifier(GetMember());
            }

            var member = GetMember();
            if (member != null)
            {
                var previousName = Script.ScriptName;
                var scriptType = GeneratorHelper.GetScriptType(Script);
                var newName = GeneratorHelper.GetScriptCacheKey(member, scriptType);
                // When the cache key computed for the member differs from the current name, the
                // old name is kept in MovedFrom before renaming.
                if (previousName != newName)
                {
                    Script.MovedFrom = new MovedFromIdentifier { TypeName = previousName };
                    Script.ScriptName = newName;
                }
            }
        }
    }

    class DefaultIconItem : ScriptGroupItem
    {
        public DefaultIconItem(string name) : base(name)
        {
        }

        public override bool IsSearchable => false;

        public override Texture2D Icon
        {
            get
            {
                // Assigned on first read and stored in base.Icon, so it is chosen once unless set
                // again.
                if (base.Icon == null)
                {
                    base.Icon = MemberIcons.GetterIcon;
                }
                return base.Icon;
            }
            set => base.Icon = value;
        }
    }

    class CallbackScriptItem : ScriptItem
    {
        readonly Action<CallbackScriptItem> onSave;

        public CallbackScriptItem(string name, Action<CallbackScriptItem> save) : base(name)
        {
            onSave = save;
        }

        public override void Apply()
        {
            // Disabled callback items are skipped; the callback may be null.
            if (IsEnabled)
            {
                onSave?.Invoke(this);
            }
        }

        /// <summary>
        /// Reported as new whatever its children are.
        /// </summary>
        public override InfoState ComputeInfoState()
        {
            return InfoState.New;
        }
    }

    class MemberScriptItem : ScriptGroupItem
    {
        public TypeIdentifier DeclaredType;
        public ReflectedType ReflectedType;
        public bool ShowInfo;

        public MemberScriptItem(string name) : base(name)
        {
        }

        public override bool IsSearchable => false;

        /// <summary>
        /// ShowInfo raises the state to at least Info, while states above Info in the enum's order
        /// are kept.
        /// </summary>
        public override InfoState ComputeInfoState()
        {
            var state = base.ComputeInfoState();
            if (ShowInfo && state < InfoState.Info)
            {
                state = InfoState.Info;
            }
            return state;
        }

        public override Texture2D Icon
        {
            get
            {
                if (base.Icon == null)
                {
                    // Obsolete reflected types get the warning icon; the choice is cached in
                    // base.Icon.
                    if (ReflectedType.HasCustomAttribute(typeof(ObsoleteAttribute), false))
                        base.Icon = MemberIcons.WarningIcon;
                    else
                        base.Icon = MemberIcons.IconForTypeReference(ReflectedType);
                }
                return base.Icon;
            }
            set => base.Icon = value;
        }
    }
}
