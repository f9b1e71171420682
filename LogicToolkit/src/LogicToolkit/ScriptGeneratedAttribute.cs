/*
 * Class attribute recording a path string and an integer index, both fixed at construction.
 */
using System;

namespace LogicToolkit
{
   [AttributeUsage(AttributeTargets.Class)]
   [IgnoreGenerator]
   public class ScriptGeneratedAttribute : Attribute
   {
      public readonly string Path;
      public readonly int Index;

      public ScriptGeneratedAttribute(string path, int index)
      {
         Path = path;
         Index = index;
      }
   }
}
