using System;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
   /// <summary>
   /// Defines a collection of references to <see cref="BlackboardAsset"/> objects or local <see cref="Blackboard"/> serialized with the <see cref="LogicController"/>.
   /// </summary>
   [Serializable]
   [IgnoreGenerator]
   public class BlackboardDataLink
   {
      internal static string GetDisplayName() => StringTable.GetString5();

      /// <summary>
      /// Keyed by UniqueId. The index order is the order used by the indexer and Count.
      /// </summary>
      [SerializeField] private IdentifiedList<UniqueId, BlackboardDataLinkReference> _References =
         new IdentifiedList<UniqueId, BlackboardDataLinkReference>();
      internal static string ReferencesPropertyName() => nameof(_References);

      /// <summary>
      /// The number of blackboards in use.
      /// </summary>
      public int Count
      {
         get { return _References.Count; }
      }

      /// <summary>
      /// Access a blackboard at the specified index.
      /// </summary>
      /// <param name="index">The index of the blackboard to get.</param>
      /// <returns>Reference point to a blackboard asset.</returns>
      public BlackboardDataLinkReference this[int index]
      {
         // Each element is a link that the caller must bind before its Blackboard is shared.
         get { return _References.GetAt(index); }
      }

      /// <summary>
      /// Attempts to retrieve a reference point to the blackboard associated with the specified identifier.
      /// </summary>
      /// <param name="id">The unique ID of the blackboard to find.</param>
      /// <param name="reference">The resulting blackboard data link reference.</param>
      /// <returns>Returns True if the BlackboardDataLinkReference could be retrieved</returns>
      public bool TryGet(UniqueId id, out BlackboardDataLinkReference reference)
      {
         // Returns false and a null reference when no link has the given id.
         return _References.TryGetById(id, out reference);
      }
   }
}
