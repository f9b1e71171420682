/*
 * Gives typed read and write access to two kinds of serialized data through SerializedProperty.
 * SerializedUniqueId maps a UniqueId onto two ulong child properties: writing splits the id into
 * low and high parts, and reading rebuilds it from them. SerializedManagedReference pairs an owner
 * object reference with a long reference id and resolves the object they point to through
 * ManagedReferenceUtility. Both look up their child properties once, in the constructor, by field
 * names that the owning types supply.
 */
using System;
using LogicToolkit;
using UnityEditor;
using UnityEngine.Serialization;

namespace Metadata
{
	internal struct SerializedUniqueId : IValueProperty<LogicToolkit.UniqueId>
	{
		public readonly SerializedProperty Property;
		private readonly SerializedProperty lowProperty;
		private readonly SerializedProperty highProperty;

		SerializedProperty IValueProperty<LogicToolkit.UniqueId>.GetProperty() => Property;

		public LogicToolkit.UniqueId GetValue()
		{
			// Starts from the default id and fills both halves, so the result depends only on the
			// two stored ulongs.
			var id = default(LogicToolkit.UniqueId);
			id.SetParts(
				lowProperty.ulongValue, highProperty.ulongValue);
			return id;
		}

		public void SetValue(LogicToolkit.UniqueId value)
		{
			value.GetParts(out ulong lowValue, out ulong highValue);
			lowProperty.ulongValue = lowValue;
			highProperty.ulongValue = highValue;
		}

		public SerializedUniqueId(SerializedProperty obj)
	  {
		  Property = obj;
		  lowProperty = obj.FindPropertyRelative(LogicToolkit.UniqueId.LowFieldName());
			highProperty = obj.FindPropertyRelative(LogicToolkit.UniqueId.HighFieldName());
	  }
  }

  /// <summary>
	/// A struct that enables read and write access to managed reference properties.
	/// </summary>
	internal struct SerializedManagedReference
	{
		public readonly SerializedProperty Property;
		/// <summary>
		/// Despite its name, this holds the reference id, which is read and written as a long.
		/// </summary>
		private readonly SerializedProperty _PropReferenceType;
		private readonly SerializedProperty _PropReferenceObject;

	  public UnityEngine.Object GetObjectReference()
	  {
		  return _PropReferenceObject.objectReferenceValue;
	  }
	
	  public void SetObjectReference(UnityEngine.Object obj)
	  {
		  _PropReferenceObject.objectReferenceValue = obj;
	  }

	  public long GetReferenceId()
	  {
		  return _PropReferenceType.longValue;
	  }
	
	  public void SetReferenceId(long refId)
	  {
	    // Skips the write when the id is already the same.
	    if (_PropReferenceType.longValue == refId) return;
		  _PropReferenceType.longValue = refId;
	  }

	  public object GetManagedReference()
	  {
	    // Resolution needs both the owner object and the id; ManagedReferenceUtility decides which
	    // object comes back.
	    return ManagedReferenceUtility.GetManagedReference(GetObjectReference(), GetReferenceId());
	  }

	  public SerializedManagedReference (SerializedProperty obj)
	  {
		  Property = obj;
		  _PropReferenceType = obj.FindPropertyRelative (Core.ManagedReferenceHolder.GetRidFieldName());
		  _PropReferenceObject = obj.FindPropertyRelative (Core.ManagedReferenceHolder.GetOwnerFieldName());
	  }
	}
}
