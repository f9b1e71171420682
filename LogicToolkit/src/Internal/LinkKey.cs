/*
 * Immutable key for BlackboardRegistry that combines a tag, a Unity instance id and a share type.
 * Two keys are equal only when all three match, and the hash mixes the same three fields, so
 * dictionary lookups agree with Equals.
 */
using System;
using LogicToolkit;

namespace Internal
{
   internal readonly struct LinkKey : IEquatable<LinkKey>
   {
      public readonly string Tag;
      public readonly int InstanceId;
      public readonly BlackboardDataLinkShareType ShareType;

      public LinkKey(string tag, int instanceId, BlackboardDataLinkShareType shareType)
      {
         Tag = tag;
         InstanceId = instanceId;
         ShareType = shareType;
      }

      public bool Equals(LinkKey other)
      {
         return Tag == other.Tag && InstanceId == other.InstanceId && ShareType == other.ShareType;
      }

      public override bool Equals(object obj)
      {
         return obj is LinkKey other && Equals(other);
      }

      public override int GetHashCode()
      {
         return HashCode.Combine(Tag, InstanceId, ShareType);
      }
   }
}
