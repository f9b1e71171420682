/*
 * Stores per-variable override values as a serialized list of entries, each pairing a variable id
 * with a value container built for the value's type. The store finds entries by linear search.
 * SetOverride creates an entry the first time it sees an id. ApplyOverrides writes each stored
 * value as the initial value of the matching blackboard variable, using a caller-supplied set of
 * already-affected ids so that the first value applied for an id wins.
 */
using System;
using System.Collections.Generic;
using LogicToolkit;

namespace Internal
{
   [Serializable]
   internal class VariableOverrideEntry
   {
      internal const string VariableIdFieldName = "_VariableId"; 
      internal const string ValueContainerFieldName = "_ValueContainer"; 

      public long GetVariableId() { return _VariableId; }
      public IValueContainer GetValueContainer() { return _ValueContainer; }

      [UnityEngine.SerializeReference]
      private IValueContainer _ValueContainer;

      /// <summary>
      /// -2 is the id an entry keeps until Create assigns a real one.
      /// </summary>
      [UnityEngine.SerializeField]
      private long _VariableId = -2L;

      private VariableOverrideEntry() { }

      public static Type GetContainerType(Type valueType)
      {
         // A value type that TypeUtility reports as matching IList<> is stored as List<element>.
         // For example, a type implementing IList<int> gets a ValueContainer<List<int>>.
         if (TypeUtility.HasGenericType(valueType, typeof(IList<>), true))
         {
            var elementType = TypeUtility.GetArrayOrListElementType(valueType);
            valueType = typeof(List<>).MakeGenericType(elementType);
         }

         return typeof(ValueContainer<>).MakeGenericType(valueType);
      }

      public static VariableOverrideEntry Create(long id, Type valueType)
      {
         var containerType = GetContainerType(valueType);
         // The as-cast yields null if the created object is not an IValueContainer; every store
         // method checks for a null container.
         var container = Activator.CreateInstance(containerType) as IValueContainer;
         return new VariableOverrideEntry() { _VariableId = id, _ValueContainer = container };
      }
   }

   [Serializable]
   internal class VariableOverrideStore
   {
      internal const string ListFieldName = "_List"; 

      public bool HasOverride(long variableId)
      {
         foreach (var item in _List)
         {
            if (item.GetVariableId() == variableId)
            {
               return true;
            }
         }

         return false;
      }

      public bool SetOverride<TValue>(long variableId, TValue value)
      {
         VariableOverrideEntry result = null;

         // There is no break, so if an id appears more than once, the last matching entry is used.
         foreach (var item in _List)
         {
            if (item.GetVariableId() == variableId)
            {
               result = item;
            }
         }

         if (result == null)
         {
            result = VariableOverrideEntry.Create(variableId, typeof(TValue));
            _List.Add(result);
         }

         // Returns false if the container is missing or rejects the value, for example when the
         // entry was created for another type. A newly added entry stays in the list even then.
         return result.GetValueContainer() != null && result.GetValueContainer().TrySetValue(value);
      }

      public bool TryGetOverride<TValue>(long variableId, out TValue value)
      {
         foreach (var item in _List)
         {
            // The first entry with this id whose container yields a TValue wins; entries with a
            // mismatched type are skipped.
            if (item.GetVariableId() == variableId && item.GetValueContainer() != null && item.GetValueContainer().TryGetValue(out value))
            {
               return true;
            }
         }

         value = default;
         return false;
      }

      public bool RemoveOverride(long variableId)
      {
         bool didRemove = false;
         // Walks backwards so RemoveAt does not shift items not yet visited, which lets every
         // entry with the id be removed.
         for (int i = _List.Count - 1; i >= 0; i--)
         {
            var item = _List[i];
            if (item.GetVariableId() == variableId)
            {
               _List.RemoveAt(i);
               didRemove = true;
            }
         }

         return didRemove;
      }

      public void ClearOverrides()
      {
         _List.Clear();
      }

      internal void ApplyOverrides(Blackboard blackboard, HashSet<long> affectedVariables)
      {
         foreach (var item in _List)
         {
            var variableId = item.GetVariableId();
            var value = item.GetValueContainer();
            // Ids already in the set are skipped, so a value applied before this call keeps
            // priority. An id is added only when SetInitialValue succeeds.
            if (value == null || affectedVariables.Contains(variableId))
            {
               continue;
            }

            if (blackboard.TryGetVariable(variableId, out var variable))
            {
               if (variable.SetInitialValue(value))
               {
                  affectedVariables.Add(variableId);
               }
            }
         }
      }

      [UnityEngine.SerializeField] private List<VariableOverrideEntry> _List = new List<VariableOverrideEntry>();
   }
}
