using System;
using Connectors;
using Metadata;

namespace Controls
{
	/// <summary>
	/// Binding that forwards reads and writes to a value property.
	/// </summary>
	/// <typeparam name="T">Type of the bound value.</typeparam>
	/// <typeparam name="TSource">Value property the binding forwards to.</typeparam>
	internal class ForwardingBinding<T, TSource> : SerializedPropertyBinder<T> where TSource : IValueProperty<T>
	{
		private readonly TSource source;

		public ForwardingBinding(TSource source) : this(source, null)
		{
		}
		/// <summary>
		/// The base binder is given the source's property, while reads and writes below go through
		/// the source itself.
		/// </summary>
		public ForwardingBinding(TSource source, Action<T> onValueChanged) : base(source.GetProperty(), onValueChanged)
		{
			this.source = source;
		}
		protected override T ReadValue()
		{
			// Reads are delegated to the source instead of the serialized property, so the source
			// decides how the value is derived.
			return source.GetValue();
		}
		protected override void WriteToProperty()
		{
			source.SetValue(Value());
		}
	}
}
