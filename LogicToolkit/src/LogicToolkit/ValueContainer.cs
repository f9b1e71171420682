/*
 * Stores one serialized value of type T and exposes it through typed and object-based getter and
 * setter interfaces. Every write path ends in SetValue(in T), which stores only when the value
 * changes and reports whether it did.
 */
namespace LogicToolkit;

using Core;
using EncodedStrings;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A container that holds a value of type T.
/// </summary>
[Serializable]
[IgnoreGenerator]
public class ValueContainer<T> : IValueContainer<T>
{
    /// <summary>
    /// nameof keeps this string in step with the field if the field is renamed.
    /// </summary>
    internal const string ValueFieldName = nameof(_Value);

    [SerializeField]
    private T _Value = default!;

    #region IValueContainer<T>
    public T GetValue() => this._Value;

    public bool SetValue(IValueGetter getter)
    {
        T newValue;
        if (ValueFlowExtensions.TryGetValue<T>(getter, out newValue!))
        {
            return this.SetValue(in newValue);
        }

        return false;
    }

    public bool SetValue(in T value)
    {
        // Equal values under EqualityComparer<T>.Default leave the field untouched and return
        // false; for example, setting 5 over 5 returns false.
        if (!ValueContainer<T>.EqualityComparer.Equals(this._Value, value))
        {
            this._Value = value;
            return true;
        }
        return false;
    }

    bool IValueSetter<T>.SetValue(in T value) => this.SetValue(in value);

    /// <summary>
    /// Returns false when the value is already default.
    /// </summary>
    public bool SetDefault()
    {
        var value = default(T)!;
        return this.SetValue(in value);
    }

    object? IValueGetter.GetValueObject() => this._Value;

    string IValueGetter.GetValueString() => NullHelper<T>.ToStringOrNull(this._Value, StringTable.GetString123());

    Type IValueBase.GetValueType() => typeof(T);

    bool IValueSetter.IsAssignableFrom(Type type) => typeof(T).IsAssignableFrom(type);

    bool IValueSetter.SetValueObject(object? value)
    {
        T newValue;
        try
        {
            // The cast throws for a mismatched type, or for null when T is a value type.
            newValue = (T)value!;
            return this.SetValue(in newValue);
        }
        catch
        {
            // On a failed cast, reference-type containers fall back to storing null, so
            // SetValueObject(5) on a string container clears it. Value-type containers keep their
            // value and return false.
            if (!typeof(T).IsValueType)
            {
                newValue = default(T)!;
                return this.SetValue(in newValue);
            }
            return false;
        }
    }

    #endregion IValueContainer<T>

    private static readonly EqualityComparer<T> EqualityComparer = EqualityComparer<T>.Default;
}
