/*
 * Abstract serializable record describing one custom attribute: its reflected attribute type and
 * its argument values.
 */
using System;
using System.Collections.Generic;
using Reflection;

namespace Metadata
{
    [Serializable]
    abstract class CustomAttributeRecord
    {
        public abstract ReflectedType GetAttributeType();

        public abstract IReadOnlyList<ArgumentValue> GetArguments();
    }
}
