using System;

namespace LogicToolkit
{
   /// <summary>
   /// Do not generate code.
   /// </summary>
   [AttributeUsage(AttributeTargets.All)]
   [IgnoreGenerator]
   public class IgnoreGeneratorAttribute : Attribute {}
}
