using System;

namespace LogicToolkit
{
   /// <summary>
   /// Assigns a field to an argument parameter.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   [IgnoreGenerator]
   public class TargetFieldNameAttribute : Attribute
   {
      /// <summary>
      /// The name of the field that the argument parameter is assigned to.
      /// </summary>
      public readonly string FieldName;

      public TargetFieldNameAttribute(string fieldName)
      {
         FieldName = fieldName;
      }
   }
}
