/*
 * Abstract link from one output port to one input port. Only code in this assembly can set the
 * ports. Id is read from the non-serialized identity holder.
 */
using System;
using System.Diagnostics;
using Internal;


namespace LogicToolkit
{
	[IgnoreGenerator]
	[HideInVariableMenu]
	[Serializable]
	public abstract class Wire
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IOutputPort _OutputPort;
		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IInputPort _InputPort;
		
		[NonSerialized]
		internal SerializedWireHolder identity;
		
		public IOutputPort OutputPort
		{
			get => _OutputPort;
			internal set => _OutputPort = value;
		}
		
		public IInputPort InputPort
		{
			get => _InputPort;
			internal set => _InputPort = value;
		}
		
		public long Id => identity.Id;
	}
}
