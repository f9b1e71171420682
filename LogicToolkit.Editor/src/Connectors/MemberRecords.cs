/*
 * Holds serializable records of reflected members. MemberRecord adds nothing to MethodModelBase.
 * EventRecord keeps its attributes, handler type and static flag in fields, while FieldRecord
 * derives every Is flag from its single FieldAttributes value. Backing fields and setters are
 * internal, so code in this assembly fills a record and other code reads it through the public
 * getters.
 */
using System;
using System.Reflection;
using Reflection;

namespace Connectors
{
    [Serializable]
    internal class MemberRecord : MethodModelBase
    {
    }

    [Serializable]
    internal class EventRecord : MemberInfoBase
    {
        private EventAttributes _Attributes;
        internal ReflectedType _EventHandlerType;
        /// <summary>
        /// Stored on its own because EventAttributes has no static bit; IsStatic returns this value
        /// exactly as it was set.
        /// </summary>
        internal bool _IsStatic;

        public EventAttributes EventAttributes
        {
            get => _Attributes;
            internal set => _Attributes = value;
        }

        public ReflectedType EventHandlerType => _EventHandlerType;

        public override bool IsStatic() => _IsStatic;
    }

    /// <summary>
    /// Serializable snapshot of a reflected field. The Is flags are computed from the stored
    /// FieldAttributes.
    /// </summary>
    [Serializable]
    internal class FieldRecord : MemberInfoBase
    {
        private FieldAttributes _Attributes;
        internal ReflectedType _FieldType;

        public FieldAttributes FieldAttributes
        {
            get => _Attributes;
            internal set => _Attributes = value;
        }

        public ReflectedType FieldType => _FieldType;

        /// <summary>
        /// Access levels are numbered values inside FieldAccessMask, not separate bits, so each
        /// access check masks and then compares for equality; for example Public | Static masks to
        /// Public, so IsPublic is true and IsFamily is false.
        /// </summary>
        public bool IsPublic => (FieldAttributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Public;

        public bool IsPrivate => (FieldAttributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Private;

        public bool IsFamily => (FieldAttributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Family;

        public bool IsAssembly => (FieldAttributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Assembly;

        public bool IsFamilyAndAssembly => (FieldAttributes & FieldAttributes.FieldAccessMask) == FieldAttributes.FamANDAssem;

        public bool IsFamilyOrAssembly => (FieldAttributes & FieldAttributes.FieldAccessMask) == FieldAttributes.FamORAssem;

        /// <summary>
        /// The remaining checks test single bits, so any nonzero result means the flag is set.
        /// </summary>
        public override bool IsStatic() => (FieldAttributes & FieldAttributes.Static) != 0;

        public bool IsInitOnly => (FieldAttributes & FieldAttributes.InitOnly) != 0;

        public bool IsLiteral => (FieldAttributes & FieldAttributes.Literal) != 0;

        public bool IsNotSerialized => (FieldAttributes & FieldAttributes.NotSerialized) != 0;

        public bool IsSpecialName => (FieldAttributes & FieldAttributes.SpecialName) != 0;

        public bool IsPinvokeImpl => (FieldAttributes & FieldAttributes.PinvokeImpl) != 0;
    }
}
