using System;

namespace LogicToolkit
{
   /// <summary>
   /// Determine which value type is used when enumerating the members or parameters.
   /// </summary>
   [AttributeUsage(
      AttributeTargets.Class | AttributeTargets.Field)]
   [IgnoreGenerator]
   public class ValueTypeAttribute : Attribute
   {
      /// <summary>
      /// The value type used in place of the declared type when members or parameters are
      /// enumerated.
      /// </summary>
      public readonly Type ValueType;

      public ValueTypeAttribute(Type valueType)
      {
         ValueType = valueType;
      }
   }
}
