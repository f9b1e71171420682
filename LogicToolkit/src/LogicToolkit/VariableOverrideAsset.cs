using Internal;
using UnityEngine;

namespace LogicToolkit
{
   /// <summary>
   /// Defines a collection of variable overrides that can be forced to a <see cref="LogicController"/>'s blackboard.
   /// </summary>
   [CreateAssetMenu(menuName = "Logic Toolkit/Variable Override Asset")]
   public class VariableOverrideAsset : ScriptableObject
   {
      /// <summary>
      /// These field names must match the serialized fields below, because other code looks them up
      /// by name.
      /// </summary>
      internal const string TargetFieldName = "_Target"; 
      internal const string VariableOverridesFieldName = "_VariableOverrides"; 

      [SerializeField] private LogicAsset _Target;

      public LogicAsset Target
      {
         get { return _Target; }
         internal set { _Target = value; }
      }

      /// <summary>
      /// Determines if an override value has bet set for the specified variable.
      /// </summary>
      public bool HasVariableOverride(long variableId)
      {
         return _VariableOverrides.HasOverride(variableId);
      }

      /// <summary>
      /// Sets an override value for the specified variable.
      /// </summary>
      /// <returns><code>False</code> if the variable does not exist or the value type does not match. <code>True</code> otherwise.</returns>
      public bool SetVariableOverride<T>(long variableId, T value)
      {
         // Null when there is no target, no controller or no blackboard. In that case the override
         // is refused.
         var blackboard = _Target?.LogicController?.Blackboard;
         // The value is checked against the target blackboard's variable type, so only existing,
         // type-compatible variables get an override.
         if (blackboard != null && blackboard.TryGetVariable(variableId, out var variable) && variable.GetValueType().IsAssignableFrom(typeof(T)))
         {
            return _VariableOverrides.SetOverride(variableId, value);
         }
         return false;
      }

      /// <summary>
      /// Attempts to get an override value for the specified variable.
      /// </summary>
      /// <returns><code>False</code> if the variable has no override or the value type does not match. <code>True</code> otherwise.</returns>
      public bool TryGetVariableOverride<T>(long variableId, out T value)
      {
         return _VariableOverrides.TryGetOverride(variableId, out value);
      }

      /// <summary>
      /// Removes the override for the specified variable.
      /// </summary>
      public bool RemoveVariableOverride(long variableId)
      {
         return _VariableOverrides.RemoveOverride(variableId);
      }

      /// <summary>
      /// Clears all variable overrides.
      /// </summary>
      public void ClearVariableOverride()
      {
         _VariableOverrides.ClearOverrides();
      }

      internal void ApplyOverrides(Blackboard blackboard, System.Collections.Generic.HashSet<long> affectedVariables)
      {
         _VariableOverrides.ApplyOverrides(blackboard, affectedVariables);
      }

      [SerializeField] private VariableOverrideStore _VariableOverrides = new VariableOverrideStore();
   }
}
