/*
 * ScriptableObject asset that owns one serialized Blackboard and lets internal code listen for the
 * asset's destruction. Handlers are combined into a single delegate with compare-exchange loops,
 * and Unity's OnDestroy invokes them. BlackboardLinkInstance uses this so that a destroyed clone
 * drops out of the registry.
 */
using System;
using System.Threading;
using Core;
using EncodedStrings;
using Internal;
using UnityEngine;

namespace LogicToolkit
{
   /// <summary>
   /// Defines a collection of auto saving key-variable pairs that can be shared between <see cref="LogicController"/> objects.
   /// </summary>
   [CreateAssetMenu(menuName = "Logic Toolkit/Blackboard"), IgnoreGenerator]
   [HelpURL("https://logictoolkit-docs.velvizo.com/manual/architecture/objects/blackboardasset.html")]
   public class BlackboardAsset : ScriptableObject, IBlackboardOwner, IBlackboardHost
   {
      internal static string GetAssetName() => StringTable.GetString96();

      /// <summary>
      /// Gets the inner blackboard dictionary.
      /// </summary>
      public Blackboard Blackboard
      {
         get { return _Blackboard; }
      }

      private Action OnDestroyImpl;

      internal void AddDestroyHandler(Action handler)
      {
         // Retries the compare-exchange until the delegate read is still the current one, so two
         // concurrent adds both survive.
         Action current = OnDestroyImpl;
         Action previous;
         do
         {
            previous = current;
            Action combined = (Action)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref this.OnDestroyImpl, combined, previous);
         }
         while (current != previous);
      }

      internal void RemoveDestroyHandler(Action handler)
      {
         Action current = OnDestroyImpl;
         Action previous;
         do
         {
            previous = current;
            Action removed = (Action)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref this.OnDestroyImpl, removed, previous);
         }
         while (current != previous);
      }

      private void OnDestroy()
      {
         // Runs whenever Unity destroys the asset, including through
         // BlackboardLinkInstance.DestroyInstance, which detaches its own handler first.
         OnDestroyImpl?.Invoke();
      }

      [SerializeField] private Blackboard _Blackboard = new Blackboard();
      internal static string BlackboardPropertyName() => nameof(_Blackboard);
   }
}
