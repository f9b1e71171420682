using System;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
   /// <summary>
   /// Defines a link to a <see cref="BlackboardAsset"/> or local <see cref="Blackboard"/> serialized with the <see cref="LogicController"/>.
   /// </summary>
   [Serializable]
   [IgnoreGenerator]
   public class BlackboardDataLinkReference : IIdentifiable<UniqueId>
   {
      internal static string GetNameLabel() => StringTable.GetString6();
      internal static string GetTagLabel() => StringTable.GetString7();
      internal static string GetShareTypeLabel() => StringTable.GetString8();
      internal static string GetAssetLabel() => StringTable.GetString9();
      internal static string GetTargetLabel() => StringTable.GetString10();

      /// <summary>
      /// A new id is generated for each freshly constructed link. Deserialization overwrites it
      /// with the stored id.
      /// </summary>
      [SerializeField] private UniqueId _Id = UniqueId.NewId();
      internal static string LinkPath() => nameof(_Id);

      [SerializeField] private string _Name = StringTable.GetString12();
      internal static string NamePath() => nameof(_Name);

      [SerializeField] private BlackboardDataLinkShareType _ShareType = BlackboardDataLinkShareType.Global;
      internal static string IdPath() => nameof(_ShareType);

      [SerializeField] private string _Tag = StringTable.GetString11();
      internal static string ValuePath() => nameof(_Tag);

      [SerializeField] private BlackboardAsset _BlackboardAsset;
      internal static string SourcePath() => nameof(_BlackboardAsset);

      internal Action changeCallback;

      private BlackboardLinkInstance _Instance;
      /// <summary>
      /// The owner is set by Bind and cleared by Unlink. It is not serialized.
      /// </summary>
      private UnityEngine.Object _Owner;

      /// <summary>
      /// Gets the data link id of the blackboard.
      /// </summary>
      public UniqueId Id
      {
         get { return _Id; }
      }

      /// <summary>
      /// Gets the name of the blackboard.
      /// </summary>
      public string Name
      {
         get { return _Name; }
      }

      /// <summary>
      /// Gets or sets the share type of the blackboard.
      /// </summary>
      public BlackboardDataLinkShareType ShareType
      {
         get { return _ShareType; }
         set
         {
            if (_ShareType == value)
            {
               return;
            }
            // The share type is part of the registry key, so the old link is dropped before the
            // change. The next access then links under the new key.
            Unlink();
            _ShareType = value;
         }
      }

      /// <summary>
      /// Gets or sets the tag assigned to the blackboard.
      /// </summary>
      public string Tag
      {
         get { return _Tag; }
         set
         {
            // A null tag is normalised to the default tag. Assigning null therefore never unlinks
            // a link that already has the default tag.
            value = value ?? StringTable.GetString11();
            if (_Tag == value)
            {
               return;
            }
            Unlink();
            _Tag = value;
         }
      }

      /// <summary>
      /// Gets or sets the blackboard asset associated with this blackboard.
      /// </summary>
      public BlackboardAsset BlackboardAsset
      {
         get { return _BlackboardAsset; }
         set
         {
            if (_BlackboardAsset == value)
            {
               return;
            }
            // The asset's instance id is part of the key, so changing the asset releases the
            // current instance first.
            Unlink();
            _BlackboardAsset = value;
         }
      }

      internal BlackboardAsset GetEffectiveAsset()
      {
         // The runtime clone takes priority. The serialized source asset is used only while the
         // link is not linked.
         return _Instance?.GetInstanceAsset() ?? _BlackboardAsset;
      }

      internal bool HasLinkedInstance()
      {
         return _Instance?.GetInstanceAsset() != null;
      }

      internal UnityEngine.Object GetBoundObject()
      {
         return _Owner;
      }

      /// <summary>
      /// Gets the blackboard.
      /// </summary>
      /// <remarks>
      /// Requesting the blackboard will cause it to be created if it hasn't already been made.
      /// </remarks>
      public Blackboard Blackboard
      {
         get
         {
            EnsureLinked();
            // Null when no asset is assigned, because Acquire then returns null.
            return _Instance?.GetBlackboard();
         }
      }

      internal void Bind(UnityEngine.Object owner)
      {
         _Owner = owner;
         EnsureLinked();
      }

      internal void EnsureLinked()
      {
         // Linking is idempotent. A second call does not add a duplicate link or reference count.
         // If Acquire returned null, the next call retries.
         if (_Instance == null)
         {
            _Instance = BlackboardRegistry.Acquire(this);
            // changeCallback fires only on a link state change. With a null asset it still fires
            // after each failed attempt.
            changeCallback?.Invoke();
         }
      }

      internal void Unlink()
      {
         if (_Instance != null)
         {
            _Instance.RemoveLink(this);
            // Only reference-counted instances are released here. Global and scene instances
            // outlive their links until the asset is destroyed or the scene unloads.
            if (_Instance.GetKey().ShareType == BlackboardDataLinkShareType.ReferenceCounter)
            {
               BlackboardRegistry.Release(_Instance);
            }
            _Instance = null;
            _Owner = null;
            changeCallback?.Invoke();
         }
      }
   }
}
