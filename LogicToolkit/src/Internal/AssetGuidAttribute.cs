/*
 * Class-level attribute that stores one GUID string, set once by its constructor.
 */
using System;

namespace Internal
{
   [AttributeUsage(AttributeTargets.Class)]
   internal class AssetGuidAttribute : Attribute
   {
      public readonly string GUID;

      public AssetGuidAttribute(string guid)
      {
         GUID = guid;
      }
   }
}
