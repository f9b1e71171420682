using System;

namespace LogicToolkit
{
   /// <summary>
   /// Add additional search keywords to the search menu.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
   [IgnoreGenerator]
   public class MenuKeywordsAttribute : Attribute
   {
      /// <summary>
      /// The keywords exactly as passed. This array is empty when the attribute is given no
      /// arguments.
      /// </summary>
      public readonly string[] Keywords;

      public MenuKeywordsAttribute(params string[] keywords)
      {
         Keywords = keywords;
      }
   }
}
