using System;
using Metadata;

namespace Connectors
{
	/// <summary>
	/// Describes one getter or setter of a property, adding the handle parameter to the base method
	/// model.
	/// </summary>
	[Serializable]
	internal class PropertyAccessor : MethodModelBase
	{
		public ParameterModel _Handle;

		public ParameterModel GetHandle() => _Handle;

		internal void SetHandle( ParameterModel handle ) => _Handle = handle;
	}
}
