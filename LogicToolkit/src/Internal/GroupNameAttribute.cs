/*
 * Class attribute, inherited by subclasses and allowed once per class, that stores a single group
 * name string.
 */
using System;
using LogicToolkit;

namespace Internal
{
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   [IgnoreGenerator]
   internal sealed class GroupNameAttribute : Attribute
   {
      public readonly string GroupName;

      public GroupNameAttribute(string groupName)
      {
         GroupName = groupName;
      }
   }
}
