/*
 * Models a type known only by name and namespace, building its full name once from those or, for a
 * nested type, from the declaring type.
 */
using System;
using LogicToolkit.Editors;
using Metadata;

namespace Connectors
{
    [Serializable]
    class ReferencedType : TypeModel
    {
        string _name;
        string _namespace;
        string _fullNameSpellingValue;

        public override string Name() => _name;

        public override string Namespace()
        {
                // When IsNested is set, the namespace comes from the declaring type. _namespace
                // is then ignored.
                if (IsNested())
                    return _DeclaringType.Namespace();

                return _namespace;
        }

        public override string FullName()
        {
                switch (_fullNameSpellingState)
                {
                    case CacheState.Unset:
                        using (StringBuilderPool.Get(out var sb))
                        {
                            // Nested types join the declaring type's full name with '+', and
                            // others join the namespace with '.'. So name C in namespace A.B gives
                            // A.B.C, nested under A.B.Outer gives A.B.Outer+C, and an empty or
                            // null namespace leaves just C.
                            if (IsNested())
                            {
                                sb.Append(DeclaringType().FullName());
                                sb.Append('+');
                            }
                            else if (!string.IsNullOrEmpty(Namespace()))
                            {
                                sb.Append(Namespace());
                                sb.Append('.');
                            }

                            sb.Append(Name());

                            // The result is kept after the first call. nestedFlag, the declaring
                            // type and the namespace must therefore be set before FullName is
                            // first read.
                            _fullNameSpellingValue = sb.ToString();
                            _fullNameSpellingState = CacheState.Setted;
                        }

                        break;
                    case CacheState.Null:
                        _fullNameSpellingValue = null;
                        break;
                }

                return _fullNameSpellingValue;
        }

        CacheState _fullNameSpellingState = CacheState.Unset;

        public ReferencedType(string name, string space)
        {
            _name = name;
            _namespace = space;
        }
    }
}
