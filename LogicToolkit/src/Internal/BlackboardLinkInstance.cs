/*
 * Holds one runtime clone of a blackboard asset, shared by every link reference that has the same
 * key. The constructor clones the source asset and listens for the clone's destruction, so a clone
 * destroyed from elsewhere removes this entry from BlackboardRegistry. DestroyInstance detaches
 * that listener before destroying the clone. AddLink and RemoveLink maintain the list of attached
 * references and raise the status callback, whose handlers are combined with compare-exchange
 * loops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LogicToolkit;

namespace Internal
{
   internal class BlackboardLinkInstance
   {
      private readonly LinkKey Key;
      private readonly BlackboardAsset SourceAsset;
      private readonly BlackboardAsset InstanceAsset;

      internal int referenceCount;

      private Action OnStatusChanged;

      internal BlackboardAsset GetSourceAsset() => SourceAsset;

      internal void AddChangeHandler(Action handler)
      {
         // Retries until no other thread replaced the delegate between the read and the
         // CompareExchange, so concurrent subscribers are not lost.
         Action current = OnStatusChanged;
         Action previous;
         do
         {
            previous = current;
            Action combined = (Action)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref this.OnStatusChanged, combined, previous);
         }
         while (current != previous);
      }

      internal void RemoveChangeHandler(Action handler)
      {
         Action current = OnStatusChanged;
         Action previous;
         do
         {
            previous = current;
            Action removed = (Action)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref this.OnStatusChanged, removed, previous);
         }
         while (current != previous);
      }

      internal List<BlackboardDataLinkReference> links = new List<BlackboardDataLinkReference>();

      public BlackboardLinkInstance(LinkKey key, BlackboardAsset source)
      {
         Key = key;
         SourceAsset = source;
         // Each instance works on its own clone, so runtime changes never reach the source asset.
         InstanceAsset = UnityEngine.Object.Instantiate(SourceAsset);
         InstanceAsset.AddDestroyHandler(OnBlackboardDestroyed);
      }

      private void OnBlackboardDestroyed()
      {
         BlackboardRegistry.Remove(this);
      }

      public LinkKey GetKey() => Key;

      public BlackboardAsset GetInstanceAsset() => InstanceAsset;

      public Blackboard GetBlackboard() => InstanceAsset.Blackboard;

      public void DestroyInstance()
      {
         // Detaching first stops the clone's destruction from calling back into
         // BlackboardRegistry.Remove for this instance.
         InstanceAsset.RemoveDestroyHandler(OnBlackboardDestroyed);
         UnityEngine.Object.Destroy(InstanceAsset);
      }

      internal void AddLink(BlackboardDataLinkReference reference)
      {
         links.Add(reference);
         OnStatusChanged?.Invoke();
      }

      internal void RemoveLink(BlackboardDataLinkReference reference)
      {
         // Only a reference that was actually in the list raises the callback; removing an absent
         // one does nothing.
         if (links.Remove(reference))
         {
            OnStatusChanged?.Invoke();
         }
      }
   }
}
