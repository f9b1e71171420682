/*
 * Wraps a generic type definition and answers name and member queries for one construction of it.
 * Name and Namespace pass straight through to the definition. FullName and the INameProvider label
 * are built from the definition plus GenericArguments() and cached behind CacheState fields. Each
 * Get* member list is built on its first call: every type found on the definition's members goes
 * through GetMetadataCache().SubstituteGenerics with _GenericArguments, and the declaring type is
 * set to this object. The arrays are then kept behind the _Resolved* flags. SubstituteMethod and
 * SubstituteParameters are shared by methods, property accessors and constructors, so all copies
 * are made the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using LogicToolkit.Editors;
using Metadata;
using Reflection;
using UnityEngine;

namespace Connectors
{
    /// <summary>
    /// Models a constructed generic type: names come from the definition plus its arguments, and
    /// members are copied from the definition lazily with each type passed through
    /// SubstituteGenerics against _GenericArguments.
    /// </summary>
    [Serializable]
    internal class SubstitutedType : TypeModel, 
        INameProvider
    {
        /// <summary>
        /// SerializeReference makes Unity store the definition by reference, which keeps whatever
        /// concrete ReflectedType subclass was passed in.
        /// </summary>
        [SerializeReference]
        private ReflectedType _GenericTypeDefinition;
        
        /// <summary>
        /// Starts as Unset; the first FullName call moves it to Setted or Null, and later calls
        /// only read the cached string.
        /// </summary>
        private CacheState _FullNameStatus = CacheState.Unset;
        
        /// <summary>
        /// Only the definition is stored here; no generic arguments are set.
        /// </summary>
        public SubstitutedType(ReflectedType gtd)
        {
            _GenericTypeDefinition = gtd;
        }
        /// <summary>
        /// Returns the definition passed to the constructor, not a copy.
        /// </summary>
        public override ReflectedType GenericTypeDefinition()
        {
            return _GenericTypeDefinition;
        }
        [SpecialName]
        public override bool IsGenericType()
        {
            // Reported for every instance, whether its arguments are closed or still contain open
            // parameters.
            return true;
        }
        [SpecialName]
        public override string Name()
        {
            // The definition's name is returned without any arguments, so two constructions of the
            // same definition share a Name; only FullName and the label tell them apart.
            return _GenericTypeDefinition.Name();
        }
        [SpecialName]
        public override string Namespace()
        {
            return _GenericTypeDefinition.Namespace();
        }

        /// <summary>
        /// Holds the FullName result once computed; it is meaningful only when _FullNameStatus is
        /// Setted.
        /// </summary>
        private string _CachedFullName;
        [SpecialName]
        public override string FullName()
        {
            // Three states: Unset computes, Null remembers that the answer was null, and Setted
            // returns the stored string.
            switch (_FullNameStatus)
            {
                case CacheState.Unset:
                    {
                        // A construction that still has open arguments gets no full name, the same
                        // rule GenericParameterModel follows by returning null. With one argument
                        // an open T the result is null; with all arguments closed the label is
                        // used.
                        if (ContainsGenericParameters())
                        {
                            _CachedFullName = null;
                        }
                        else
                        {
                            _CachedFullName = ((INameProvider)this).Label();
                        }
                        // The label is always a built string, so Null is reached here only through
                        // the open-parameter branch.
                        _FullNameStatus = _CachedFullName != null ? CacheState.Setted : CacheState.Null;

                        break;
                    }
                case CacheState.Null:
                    {
                        _CachedFullName = null;
                        break;
                    }
                case CacheState.Setted:
                default: break;
            }
            return _CachedFullName;
        }

        private string _CachedLabel;
        private CacheState _LabelStatus;
        [SpecialName]
        string INameProvider.Label()
        {
            // Nothing here ever sets _LabelStatus to Null, so in practice this either
            // builds the label once or returns the cached one.
            switch (_LabelStatus)
            {
                case CacheState.Unset:
                    {
                        // The using declaration returns the pooled builder when this case block
                        // ends, so the string has to be taken from it before the block closes.
                        using var scope = StringBuilderPool.Get(out var b);
                        
                        // Nested types are written as a nested name, declaring type then '+', and
                        // the namespace is left off; other types use namespace and '.' when a
                        // namespace exists.
                        if (_GenericTypeDefinition.IsNested())
                        {
                            // The declaring type's FullName already carries its namespace, which
                            // is why the namespace is not appended again on this path.
                            b.Append(_GenericTypeDefinition.DeclaringType().FullName());
                            b.Append('+');
                        }
                        else if (!string.IsNullOrEmpty(_GenericTypeDefinition.Namespace()))
                        {
                            b.Append(_GenericTypeDefinition.Namespace());
                            b.Append('.');
                        }

                        b.Append(_GenericTypeDefinition.Name());

                        // Arguments are written inside one pair of brackets. For namespace N, name
                        // Pair, and arguments an open parameter T and a closed type whose
                        // assembly-qualified name is Q, the label is N.Pair[T,[Q]].
                        b.Append('[');
                        var genericArguments = GenericArguments();
                        for (int i = 0; i < genericArguments.Count; i++)
                        {
                            var genericArgumentType = genericArguments[i];
                            if (i > 0)
                            {
                                b.Append(',');
                            }
                            // Open parameters are written by bare name because
                            // GenericParameterModel returns null for its assembly-qualified name.
                            if (genericArgumentType.IsGenericParameter())
                            {
                                b.Append(genericArgumentType.Name());
                            }
                            else
                            {
                                b.Append('[');
                                // An assembly-qualified name itself contains commas, so the inner
                                // brackets keep it apart from the commas that separate arguments.
                                b.Append(genericArgumentType.AssemblyQualifiedName());
                                b.Append(']');
                            }
                        }
                        b.Append(']');
                        // The status is set only after the string is stored, so a later call never
                        // sees Setted with an empty cache.
                        _CachedLabel = b.ToString();
                        _LabelStatus = CacheState.Setted;
                        break;
                    }
                case CacheState.Null:
                    {
                        _CachedLabel = null;
                        break;
                    }
                case CacheState.Setted:
                default: break;
            }
            return _CachedLabel;
        }

        /// <summary>
        /// Holds the result of the argument scan; meaningful only once
        /// _ContainsGenericParametersStatus is Setted.
        /// </summary>
        private bool _CachedContainsGenericParameters;
        private CacheState _ContainsGenericParametersStatus;
        [SpecialName]
        public override bool ContainsGenericParameters()
        {
            switch (_ContainsGenericParametersStatus)
            {
                case CacheState.Unset:
                    {
                        // Starts at false, so a construction with no arguments counts as closed.
                        _CachedContainsGenericParameters = false;
                        foreach (var genericArgument in GenericArguments())
                        {
                            var genericArgumentType = genericArgument;
                            // An array argument is looked at through its element type, so an
                            // array of an open parameter still counts as open.
                            if (genericArgumentType.IsArray())
                            {
                                // Only one array level is unwrapped, so an argument T[] is tested
                                // as T.
                                genericArgumentType = genericArgumentType.ElementType();
                            }
                            // One open argument is enough for the whole type to contain generic
                            // parameters, so the scan stops at the first one.
                            if (genericArgumentType.ContainsGenericParameters())
                            {
                                _CachedContainsGenericParameters = true;
                                break;
                            }
                        }

                        // Set after the scan whether it found an open argument or not, so the loop
                        // runs at most once per instance.
                        _ContainsGenericParametersStatus = CacheState.Setted;
                        break;
                    }
                case CacheState.Setted:
                default: break;
            }
            return _CachedContainsGenericParameters;
        }

        /// <summary>
        /// Copies each parameter with its type substituted and points it at the new member.
        /// Name, attributes and custom attributes come from the source; the custom attributes array
        /// is shared, not cloned.
        /// </summary>
        private ParameterModel[] SubstituteParameters(MemberInfoBase member, IReadOnlyList<ParameterModel> plist)
        {
            // An empty list returns the shared empty array, so nothing is allocated for
            // parameterless members.
            if (plist.Count > 0)
            {
                var arr = new ParameterModel[plist.Count];
                for(int i = 0; i < plist.Count; i++)
                {
                    var p = plist[i];
                    var pn = new ParameterModel();
                    pn.Name = p.Name;
                    pn.Attributes = p.Attributes;
                    // Each parameter type is substituted with the same _GenericArguments used for
                    // every other member of this type.
                    pn._ParameterType = GetMetadataCache().SubstituteGenerics(p.ParameterType, _GenericArguments);
                    pn._CustomAttributes = p._CustomAttributes;
                    // The copy points at the new member passed in, not at the definition's member,
                    // so walking from a parameter back to its member stays inside this
                    // construction.
                    pn._Member = member;
                    arr[i] = pn;
                }
                return arr;
            }
            else
            {
                return Array.Empty<ParameterModel>();
            }
        }
        /// <summary>
        /// Builds a copy of an accessor or method declared on this type. The return parameter from
        /// GetReturnParameter is substituted when there is one, and the parameters always are.
        /// </summary>
        private PropertyAccessor SubstituteMethod(PropertyAccessor method)
        {
            // A null return parameter leaves the copy without one; only the parameter list is
            // always rebuilt.
            var ret = method.GetReturnParameter();
            PropertyAccessor tm = new PropertyAccessor();
            tm.SetMetadataCache(GetMetadataCache());
            tm.SetName(method.GetName());
            // Setting the declaring type to this makes the copied method report the constructed
            // type rather than the definition.
            tm._DeclaringType = this;
            tm._CustomAttributes = method._CustomAttributes;
            tm.SetAttributes(method.GetAttributes());
            // The method's own generic-parameter flag is copied unchanged; only types are
            // substituted against this type's arguments.
            tm.SetHasGenericParameters(method.HasGenericParameters());
            if (ret != null)
            {
                var newret = GetMetadataCache().SubstituteGenerics(ret.ParameterType, _GenericArguments);
                var pn = new ParameterModel();
                pn.Name = ret.Name;
                pn.Attributes = ret.Attributes;
                pn._ParameterType = newret;
                pn._Member = tm;
                pn._CustomAttributes = ret._CustomAttributes;
                tm.SetReturnParameter(pn);
            }
            // Runs after tm is set up, so each new parameter points at the finished copy.
            tm.parameters = SubstituteParameters(tm, method.GetParameters());
            return tm;
        }

        /// <summary>
        /// This variable is like the c++ mutable keyword.
        /// </summary>
        [SerializeField]
        private bool _ResolvedFields = false;
        /// <summary>
        /// This variable is like the c++ mutable keyword.
        /// </summary>
        [SerializeField]
        private bool _ResolvedConstructors = false;
        /// <summary>
        /// This variable is like the c++ mutable keyword.
        /// </summary>
        [SerializeField]
        private bool _ResolvedMethods = false;
        /// <summary>
        /// This variable is like the c++ mutable keyword.
        /// </summary>
        [SerializeField]
        private bool _ResolvedEvents = false;
        /// <summary>
        /// This variable is like the c++ mutable keyword.
        /// </summary>
        [SerializeField]
        private bool _ResolvedProperties = false;
        public override IReadOnlyList<FieldRecord> GetFields()
        {
            // The array is built once, on the first call; later calls return the same array
            // object.
            if (!_ResolvedFields)
            {
                var origfields = _GenericTypeDefinition.GetFields();
                if (origfields.Count > 0)
                {
                    _Fields = new FieldRecord[origfields.Count];
                    for (int i = 0; i < origfields.Count; i++)
                    {
                        var origfield = origfields[i];
                        // The field type is substituted; name and attributes are copied as they
                        // are.
                        var newtype = GetMetadataCache().SubstituteGenerics(origfield.FieldType, _GenericArguments);
                        var newfieldinfo = new FieldRecord();
                        newfieldinfo.SetMetadataCache(GetMetadataCache());
                        newfieldinfo.SetName(origfield.GetName());
                        newfieldinfo._DeclaringType = this;
                        newfieldinfo.FieldAttributes = origfield.FieldAttributes;
                        // Unlike the other members, fields get a fresh copy of their custom
                        // attributes array instead of sharing the source array.
                        newfieldinfo._CustomAttributes = System.Linq.Enumerable.ToArray(origfield.GetCustomAttributes());
                        newfieldinfo._FieldType = newtype;
                        _Fields[i] = newfieldinfo;
                    }
                }
                else
                {
                    _Fields = Array.Empty<FieldRecord>();
                }
                // The flag is set only after the whole array is filled, so if a substitution
                // throws, the next call starts the build again.
                _ResolvedFields = true;
            }
            return _Fields;
        }
        /// <summary>
        /// Constructors are copied without a return parameter; only their parameters are
        /// substituted.
        /// </summary>
        public override IReadOnlyList<MemberRecord> GetConstructors()
        {
            if (!_ResolvedConstructors)
            {
                var origconsts = _GenericTypeDefinition.GetConstructors();
                if (origconsts.Count > 0)
                {
                    _Constructors = new MemberRecord[origconsts.Count];
                    for (int i = 0; i < origconsts.Count; i++)
                    {
                        var origconst = origconsts[i];
                        MemberRecord tc = new MemberRecord();
                        tc.SetMetadataCache(GetMetadataCache());
                        tc.SetName(origconst.GetName());
                        tc._DeclaringType = this;
                        tc._CustomAttributes = origconst._CustomAttributes;
                        tc.SetAttributes(origconst.GetAttributes());
                        tc.SetHasGenericParameters(origconst.HasGenericParameters());
                        // Passing tc makes each copied parameter refer back to the new
                        // constructor.
                        tc.parameters = SubstituteParameters(tc, origconst.GetParameters());
                        _Constructors[i] = tc;
                    }
                }
                else
                {
                    _Constructors = Array.Empty<MemberRecord>();
                }
                _ResolvedConstructors = true;
            }
            return _Constructors;
        }
        public override IReadOnlyList<PropertyAccessor> GetMethods()
        {
            if (!_ResolvedMethods)
            {
                var origmethods = _GenericTypeDefinition.GetMethods();
                if (origmethods.Count > 0)
                {
                    _Methods = new PropertyAccessor[origmethods.Count];
                    for (int i = 0; i < origmethods.Count; i++)
                    {
                        var origmethod = origmethods[i];
                        // Each method goes through SubstituteMethod, the same path property
                        // accessors take.
                        _Methods[i] = SubstituteMethod(origmethod);
                    }
                }
                else
                {
                    _Methods = Array.Empty<PropertyAccessor>();
                }
                _ResolvedMethods = true;
            }
            return _Methods;
        }
        public override IReadOnlyList<EventRecord> GetEvents()
        {
            if (!_ResolvedEvents)
            {
                var origevents = _GenericTypeDefinition.GetEvents();
                if (origevents.Count > 0)
                {
                    _Events = new EventRecord[origevents.Count];
                    for (int i = 0; i < origevents.Count; i++)
                    {
                        var origevent = origevents[i];
                        var newevent = new EventRecord();
                        newevent.SetMetadataCache(GetMetadataCache());
                        newevent.SetName(origevent.GetName());
                        newevent._DeclaringType = this;
                        newevent._CustomAttributes = origevent._CustomAttributes;
                        newevent.EventAttributes = origevent.EventAttributes;
                        // Only the handler type is substituted; attributes and the static flag are
                        // copied from the source event.
                        newevent._EventHandlerType = GetMetadataCache().SubstituteGenerics(origevent.EventHandlerType, _GenericArguments);
                        newevent._IsStatic = origevent.IsStatic();
                        _Events[i] = newevent;
                    }
                }
                else
                {
                    _Events = Array.Empty<EventRecord>();
                }
                _ResolvedEvents = true;
            }
            return _Events;
        }
        public override IReadOnlyList<PropertyDescriptor> GetProperties()
        {
            if (!_ResolvedProperties)
            {
                var origproperties = _GenericTypeDefinition.GetProperties();
                if (origproperties.Count > 0)
                {
                    _Properties = new PropertyDescriptor[origproperties.Count];
                    for (int i = 0; i < origproperties.Count; i++)
                    {
                        var origproperty = origproperties[i];
                        // The property type is substituted separately from the accessor return
                        // types, which SubstituteMethod handles.
                        var newtype = GetMetadataCache().SubstituteGenerics(origproperty.GetPropertyType(), _GenericArguments);

                        PropertyAccessor newget = null;
                        PropertyAccessor newset = null;
                        if (origproperty.GetGetMethod() != null)
                        {
                            // This makes a new accessor object, separate from the entry GetMethods
                            // builds for the same source method, so comparing the two by reference
                            // gives false.
                            newget = SubstituteMethod(origproperty.GetGetMethod());
                        }
                        if (origproperty.GetSetMethod() != null)
                        {
                            newset = SubstituteMethod(origproperty.GetSetMethod());
                        }
                        var newproperty = new PropertyDescriptor();
                        newproperty.SetMetadataCache(GetMetadataCache());
                        newproperty.SetName(origproperty.GetName());
                        newproperty._DeclaringType = this;
                        newproperty._CustomAttributes = origproperty._CustomAttributes;
                        newproperty.SetAttributes(origproperty.GetAttributes());
                        newproperty._PropertyType = newtype;
                        // Readability and writability are copied from the source property, not
                        // worked out from whether a copied accessor exists.
                        newproperty.SetCanRead(origproperty.CanRead());
                        newproperty.SetCanWrite(origproperty.CanWrite());
                        newproperty._GetMethod = newget;
                        newproperty._SetMethod = newset;
                        newproperty._HasDefaultValue = origproperty.IsStatic();
                        _Properties[i] = newproperty;
                    }
                }
                else
                {
                    _Properties = Array.Empty<PropertyDescriptor>();
                }
                _ResolvedProperties = true;
            }
            // Returns the cached array; later changes to the definition's properties are not
            // picked up once _ResolvedProperties is true.
            return _Properties;
        }
    }
}
