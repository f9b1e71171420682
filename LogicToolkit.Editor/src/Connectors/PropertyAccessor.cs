using System;
using Metadata;

namespace Connectors
{
	/// <summary>
	/// Describes a method, such as a getter or setter of a property, adding the return parameter to
	/// the base method model.
	/// </summary>
	[Serializable]
	internal class PropertyAccessor : MethodModelBase
	{
		public ParameterModel _Handle;

		public ParameterModel GetReturnParameter() => _Handle;

		internal void SetReturnParameter( ParameterModel returnParameter ) => _Handle = returnParameter;
	}
}
