using System;

namespace LogicToolkit
{
   /// <summary>
   /// Do not generate a variable for the this type.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   [IgnoreGenerator]
   public class HideInVariableMenuAttribute : Attribute { }
}
