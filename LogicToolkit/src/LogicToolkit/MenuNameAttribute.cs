using System;

namespace LogicToolkit
{
   /// <summary>
   /// Set an alternative menu name for this node.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
   [IgnoreGenerator]
   public sealed class MenuNameAttribute : Attribute
   {
      /// <summary>
      /// Replaces the menu name for this class only, because Inherited is false.
      /// </summary>
      public readonly string MenuName;

      public MenuNameAttribute(string menuName)
      {
         MenuName = menuName;
      }
   }
}
