using System;

namespace LogicToolkit
{
   /// <summary>
   /// Do not generate a variable for the specified type.
   /// </summary>
   [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
   [IgnoreGenerator]
   public class HideTypeInVariableMenuAttribute : Attribute
   {
      /// <summary>
      /// The type whose variable is left out of the variable menu. This attribute can be applied to
      /// the assembly more than once.
      /// </summary>
      public readonly Type Type;

      public HideTypeInVariableMenuAttribute(Type type)
      {
         Type = type;
      }
   }
}
