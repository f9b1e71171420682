/*
 * Maps each link key to one shared BlackboardLinkInstance and raises a registry-wide callback
 * whenever an entry is added or removed. Acquire creates the instance on the first request for a
 * tag, asset and share type, then attaches the reference. For reference-counted keys, Release
 * decrements the count and removes the entry at zero; other share types are removed at once.
 * Scene-shared entries are dropped when a scene that is not a sub-scene unloads. Remove destroys
 * the clone only if the key was still registered.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LogicToolkit;
using UnityEngine.Pool;
using UnityEngine.SceneManagement;

namespace Internal
{
   internal static class BlackboardRegistry
   {
      /// <summary>
      /// Keyed by value, so references with equal tags, asset ids and share types get the same
      /// instance.
      /// </summary>
      private static Dictionary<LinkKey, BlackboardLinkInstance> Instances;

      private static Action OnStatusChanged;

      internal static void AddRegistryHandler(Action handler)
      {
         Action current = OnStatusChanged;
         Action previous;
         do
         {
            previous = current;
            Action combined = (Action)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref OnStatusChanged, combined, previous);
         }
         while (current != previous);
      }

      internal static void RemoveRegistryHandler(Action handler)
      {
         Action current = OnStatusChanged;
         Action previous;
         do
         {
            previous = current;
            Action removed = (Action)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref OnStatusChanged, removed, previous);
         }
         while (current != previous);
      }

      static BlackboardRegistry()
      {
         Instances = new Dictionary<LinkKey, BlackboardLinkInstance>();
         // Subscribed once, when the class is first used.
         SceneManager.sceneUnloaded += OnSceneUnloaded;
      }

      private static bool TryGetValue(LinkKey key, out BlackboardLinkInstance instance)
      {
         if (Instances.TryGetValue(key, out instance))
         {
            return true;
         }

         return false;
      }

      private static void OnSceneUnloaded(Scene scene)
      {
         if (scene.isSubScene)
         {
            return;
         }

         // Keys are gathered into a pooled set before removal, because Remove changes the
         // dictionary, which must not change while the foreach runs over it.
         using var _ = CollectionPool<HashSet<LinkKey>, LinkKey>.Get(out var sceneKeys);

         foreach (var kvp in Instances)
         {
            var instance = kvp.Value;
            if (instance.GetKey().ShareType == BlackboardDataLinkShareType.Scene)
            {
               sceneKeys.Add(kvp.Key);
            }
         }

         foreach (var key in sceneKeys)
         {
            var instance = Instances[key];
            BlackboardRegistry.Remove(instance);
         }
      }

      public static void Remove(BlackboardLinkInstance instance)
      {
         // Only the call that actually removes the key destroys the clone and notifies. Repeated
         // Remove calls for one instance therefore do nothing after the first.
         if (Instances.Remove(instance.GetKey()))
         {
            instance.DestroyInstance();
            OnStatusChanged?.Invoke();
         }
      }

      public static BlackboardLinkInstance Acquire(BlackboardDataLinkReference reference)
      {
         var asset = reference.BlackboardAsset;
         if (asset == null)
         {
            return null;
         }

         // The asset is identified by its Unity instance id. For example, two references with tag
         // A, the same asset and the Global share type get one instance, while a different tag
         // gives a second instance.
         var key = new LinkKey(reference.Tag, asset.GetInstanceID(), reference.ShareType);
         if (!BlackboardRegistry.TryGetValue(key, out var instance))
         {
            instance = new BlackboardLinkInstance(key, asset);
            Instances.Add(key, instance);
            OnStatusChanged?.Invoke();
         }

         instance.AddLink(reference);

         // Only ReferenceCounter keys are counted. Other share types stay registered until Remove
         // runs or, for Scene, until a scene unloads.
         if (instance.GetKey().ShareType == BlackboardDataLinkShareType.ReferenceCounter)
         {
            instance.referenceCount++;
         }

         return instance;
      }

      public static void Release(BlackboardLinkInstance instance)
      {
         if (instance.GetKey().ShareType == BlackboardDataLinkShareType.ReferenceCounter)
         {
            // For example, two acquires give a count of 2. The first release leaves 1 and returns;
            // the second reaches 0 and removes the entry.
            instance.referenceCount--;
            if (instance.referenceCount > 0)
            {
               return;
            }
         }

         BlackboardRegistry.Remove(instance);
      }

      internal static void CollectInstances(List<BlackboardLinkInstance> instances)
      {
         // Appends to the caller's list without clearing it first.
         foreach (var kvp in Instances)
         {
            var instance = kvp.Value;
            instances.Add(instance);
         }
      }
   }
}
