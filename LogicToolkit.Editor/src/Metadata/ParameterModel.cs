/*
 * Holds serialized metadata for one method parameter: its name, attribute flags, type, owning
 * member and custom attributes. Name and Attributes can be set only within the assembly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Reflection;

namespace Metadata
{
    [Serializable]
    class ParameterModel
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ParameterAttributes _attrs;

        [UnityEngine.SerializeReference] internal ReflectedType _ParameterType;
        [UnityEngine.SerializeReference] internal MemberInfoBase _Member;
        [UnityEngine.SerializeReference] internal CustomAttributeRecord[] _CustomAttributes;

        public string Name { get => _name; internal set => _name = value; }

        public ParameterAttributes Attributes { get => _attrs; internal set => _attrs = value; }

        public ReflectedType ParameterType => _ParameterType;

        public MemberInfoBase Member => _Member;
        
        public IReadOnlyList<CustomAttributeRecord> CustomAttributes => _CustomAttributes;

        /// <summary>
        /// IsIn and IsOut test single bits of Attributes, so both are true for an [In, Out]
        /// parameter.
        /// </summary>
        public bool IsIn => (Attributes & ParameterAttributes.In) != 0;

        // This returns whether the [Out] attribute is set in paramatt, not 
        //      whether the parameter is a value such as 
        //        "int&" -- a ByRef type which could be an input or output

        public bool IsOut => (Attributes & ParameterAttributes.Out) != 0;
        /// <summary>
        /// Matches attributes by full name, not by type identity, and returns the first record
        /// whose attribute type's FullName equals it. The attribute list must be non-null, or the
        /// loop throws.
        /// </summary>
        public virtual CustomAttributeRecord GetCustomAttribute(System.Type attributeType, bool inherit)
        {
            var attrName = attributeType.FullName;
            foreach (var attrInfo in CustomAttributes)
            {
                if (attrInfo.GetAttributeType().FullName() == attrName)
                {
                    return attrInfo;
                }
            }

            return null;
        }
        public virtual bool IsDefined(System.Type attributeType, bool inherit)
        {
            // True exactly when GetCustomAttribute finds a match, so it follows the same full-name
            // comparison.
            return GetCustomAttribute(attributeType, inherit) != null;
        }
    }
}
