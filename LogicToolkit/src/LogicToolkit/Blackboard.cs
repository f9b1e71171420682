using System;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
   /// <summary>
   /// Defines a collection of key / variable pairs.
   /// </summary>
   [Serializable]
   [IgnoreGenerator]
   public class Blackboard : ISerializationCallbackReceiver
   {
      internal static string GetDefaultName() => StringTable.GetString4();

      /// <summary>
      /// The list is keyed by long id, and its order is the index order used by GetEntryAt and
      /// VariablesCount.
      /// </summary>
      [SerializeField] private IdentifiedList<long, BlackboardEntry> _Variables =
         new IdentifiedList<long, BlackboardEntry>();

      internal static string GetVariablesPropertyName() => nameof(_Variables);

      /// <summary>
      /// Gets the number of named variables in the blackboard.
      /// </summary>
      public int VariablesCount
      {
         get { return _Variables.Count; }
      }

      internal BlackboardEntry GetEntryAt(int index)
      {
         return _Variables.GetAt(index);
      }

      /// <summary>
      /// Gets the variable at the specified index.
      /// </summary>
      /// <remarks>
      /// Object is invalid if the name or value type has changed. Do not cache.
      /// </remarks>
      public Variable GetVariableAt(int index)
      {
         // Returns null when the entry at the index is null.
         return GetEntryAt(index)?.GetManagedReference();
      }

      internal bool TryGetEntry(long id, out BlackboardEntry result)
      {
         return _Variables.TryGetById(id, out result);
      }

      /// <summary>
      /// Attempts to retrieve the blackboard variable by the specified name.
      /// </summary>
      /// <param name="id">The variable unique id to search for.</param>
      /// <param name="variable">The resulting variable. May be the default if the function returns <code>false</code>.</param>
      /// <returns><c>true</c> if the variable was found; otherwise, <c>false</c>.</returns>
      /// <remarks>
      /// Object is invalid if the name or value type has changed. Do not cache.
      /// </remarks>
      public bool TryGetVariable(long id, out Variable variable)
      {
         if (TryGetEntry(id, out var item))
         {
            variable = item.GetManagedReference();
            return true;
         }

         variable = default;
         return false;
      }

      /// <summary>
      /// Attempts to get the first blackboard variable by the specified name.
      /// </summary>
      /// <param name="name">The variable name to search for.</param>
      /// <param name="variable">The resulting variable. May be the default if the function returns <code>false</code>.</param>
      /// <returns><c>true</c> if the variable was found; otherwise, <c>false</c>.</returns>
      /// <remarks>
      /// Variable names are not unique. If multiple variables with the same name exist, only the first one is returned.
      /// </remarks>
      public bool TryGetVariable(string name, out Variable variable)
      {
         using (var enumerator = _Variables.GetItemEnumerator())
         {
            while (enumerator.MoveNext())
            {
               var entry = enumerator.Current;
               // This does a linear scan with ordinal string equality. The first match in list
               // order wins, and a null name matches only an entry whose name is null.
               if (entry.GetName() == name)
               {
                  variable = entry.GetManagedReference();
                  return true;
               }
            }
         }

         variable = default;
         return false;
      }

      /// <summary>
      /// Attempts to retrieve the variable ID by the specified name.
      /// </summary>
      /// <param name="name">The variable name to search for.</param>
      /// <returns>Id of the named variable or -1 if not found.</returns>
      /// <remarks>
      /// Variable names are not unique. If multiple variables with the same name exist, only the id of the first one is returned.
      /// </remarks>
      public long NameToId(string name)
      {
         if (TryGetVariable(name, out var variable))
         {
            return variable.Id;
         }

         // -1 is the not-found value. Callers must check for it before using the result as an id.
         return -1;
      }

      void ISerializationCallbackReceiver.OnBeforeSerialize()
      {}

      /// <summary>
      /// Entries carry no serialized back-reference to their blackboard, so each one is rebound
      /// here after every deserialize. Without this step, entries would have no blackboard after
      /// loading.
      /// </summary>
      void ISerializationCallbackReceiver.OnAfterDeserialize()
      {
         using (var enumerator = _Variables.GetItemEnumerator())
         {
            while (enumerator.MoveNext())
            {
               var entry = enumerator.Current;
               entry.SetBlackboard(this);
            }
         }
      }

      /// <summary>
      /// Null entries and null variables are skipped. This method and RestoreAllDefaults walk the
      /// same index order.
      /// </summary>
      internal void StoreAllDefaults()
      {
         for (int i = 0; i < _Variables.Count; i++)
         {
            var entry = _Variables.GetAt(i);
            var variable = entry?.GetManagedReference();
            variable?.StoreDefaults();
         }
      }

      internal void RestoreAllDefaults()
      {
         for (int i = 0; i < _Variables.Count; i++)
         {
            var entry = _Variables.GetAt(i);
            var variable = entry?.GetManagedReference();
            variable?.RestoreDefaults();
         }
      }
   }
}
