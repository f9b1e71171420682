/*
 * Base for field bindings. Subclasses decide which fields they support, and assigning TargetType
 * calls OnChanged only when the type actually differs.
 */
using System;
using System.Reflection;
using Reflection;

namespace PropertyDrawers
{
    abstract class FieldBindingBase
    {
        Type m_TargetType;

        public abstract bool IsFieldSupported(FieldInfo field);

        public Type TargetType
        {
            get => m_TargetType;
            internal set
            {
                if (m_TargetType != value)
                {
                    m_TargetType = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// New bindings start enabled.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        internal global::Reflection.FieldBinding Owner { get; set; }

        protected virtual void OnChanged()
        {
        }
    }
}
