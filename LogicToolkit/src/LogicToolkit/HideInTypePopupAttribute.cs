using System;

namespace LogicToolkit
{
   /// <summary>
   /// Do not generate a type for the type popup.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
   [IgnoreGenerator]
   public class HideInTypePopupAttribute : Attribute { }
}
