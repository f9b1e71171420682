/*
 * Base for pooled argument editors that keep a unique id in a serialized child property and let
 * subclasses set the target type. The id wrapper is created in Initialize, so GetId and SetId
 * depend on it.
 */
using System;
using Localization;
using LogicToolkit;
using Metadata;

namespace PropertyDrawers
{
    internal abstract class ArgumentBase<T> :
        PooledPropertyEditor<T>
        where T : PooledPropertyEditor<T>, new()
    {
        private SerializedUniqueId _id;

        public abstract void SetTargetType(Type type);

        public UniqueId GetId() => _id.GetValue();

        public void SetId(UniqueId id) => _id.SetValue(id);

        protected override void Initialize()
        {
            _id = new SerializedUniqueId(Property.FindPropertyRelative(StringTable.GetString119()));
        }
    }
}
