/*
 * Class attribute holding one MemberIconKind value, set by its constructor and read through Kind.
 */
using System;

namespace LogicToolkit
{
   /// <summary>
   /// Assigns an icon.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   [IgnoreGenerator]
   public class MemberIconAttribute : Attribute
   {
      public readonly MemberIconKind Kind;

      public MemberIconAttribute(MemberIconKind kind)
      {
         Kind = kind;
      }
   }
}
