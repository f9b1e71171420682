using System;
using System.Threading;
using Internal;

namespace LogicToolkit
{
   /// <summary>
   /// Base class of a named variable stored in a <see cref="Blackboard"/>.
   /// </summary>
   [IgnoreGenerator]
   public abstract class Variable : IVariable, IValueContainer, IValueGetter, IValueBase, IValueSetter
   {
      /// <summary>
      /// Not serialized. Id and Name read through this field, so they throw until an entry has been
      /// assigned.
      /// </summary>
      [NonSerialized] internal BlackboardEntry entry;

      private Action valueChangedHandlers;

      protected abstract object GetObject();

      protected abstract string GetString();

      public abstract Type GetValueType();

      public abstract bool SetValueWithoutNotify(object value);

      public abstract bool SetValueWithoutNotify(IValueGetter valueGetter);

      public abstract bool SetDefaultWithoutNotify();

      protected internal abstract void StoreDefaults();

      protected internal abstract void RestoreDefaults();

      protected internal abstract bool SetInitialValue(IValueGetter valueGetter);

      /// <summary>
      /// Gets the unique id of the variable.
      /// </summary>
      public long Id
      {
         get { return entry.Id; }
      }

      /// <summary>
      /// Gets the name of the variable.
      /// </summary>
      public string Name
      {
         get { return entry.GetName(); }
      }

      /// <summary>
      /// Raised when the value of the variable changes.
      /// </summary>
      public event Action ValueChanged
      {
         add
         {
            Action current = valueChangedHandlers;
            Action previous;
            // This is a lock-free compare-and-swap loop. It retries until no other thread has
            // replaced the delegate between the read and the swap, so concurrent subscribers are
            // not lost.
            do
            {
               previous = current;
               Action combined = (Action)Delegate.Combine(previous, value);
               current = Interlocked.CompareExchange(ref valueChangedHandlers, combined, previous);
            }
            while (current != previous);
         }
         remove
         {
            // The same compare-and-swap loop as add. Removing a handler that is not subscribed
            // leaves the list unchanged.
            Action current = valueChangedHandlers;
            Action previous;
            do
            {
               previous = current;
               Action removed = (Action)Delegate.Remove(previous, value);
               current = Interlocked.CompareExchange(ref valueChangedHandlers, removed, previous);
            }
            while (current != previous);
         }
      }

      protected internal void RaiseValueChanged()
      {
         // Handlers run on the calling thread. When there are no subscribers, nothing happens.
         valueChangedHandlers?.Invoke();
      }

      object IValueGetter.GetValueObject()
      {
         return GetObject();
      }

      string IValueGetter.GetValueString()
      {
         return GetString();
      }

      bool IValueSetter.IsAssignableFrom(Type type)
      {
         // True when a value of the given type can be assigned to this variable's value type,
         // including derived types.
         return GetValueType().IsAssignableFrom(type);
      }

      /// <summary>
      /// The change notification is raised only when the setter reports success. A failed
      /// assignment stays silent.
      /// </summary>
      bool IValueSetter.SetValueObject(object value)
      {
         if (SetValueWithoutNotify(value))
         {
            RaiseValueChanged();
            return true;
         }

         return false;
      }

      /// <summary>
      /// Sets the value from the specified getter and raises <see cref="ValueChanged"/> on success.
      /// </summary>
      public bool SetValue(IValueGetter valueGetter)
      {
         if (SetValueWithoutNotify(valueGetter))
         {
            RaiseValueChanged();
            return true;
         }

         return false;
      }

      /// <summary>
      /// Resets the value to its default and raises <see cref="ValueChanged"/> on success.
      /// </summary>
      public bool SetDefault()
      {
         if (SetDefaultWithoutNotify())
         {
            RaiseValueChanged();
            return true;
         }

         return false;
      }
   }
}
