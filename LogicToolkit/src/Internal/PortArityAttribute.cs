/*
 * Class attribute with two flags, MultiOutput and MultiInput, each set once by the constructor.
 */
using System;
using LogicToolkit;


namespace Internal
{
	[IgnoreGenerator]
	[AttributeUsage(AttributeTargets.Class)]
	internal class PortArityAttribute : Attribute
	{
		public readonly bool MultiOutput;
		
		public readonly bool MultiInput;
		
		public PortArityAttribute(bool multiOutput, bool multiInput)
		{
			MultiOutput = multiOutput;
			MultiInput = multiInput;
		}
	}
}
