using Connectors;
using UnityEngine;
using UnityEngine.UIElements;

namespace Controls
{
	/// <summary>
	/// Style binding that resolves a custom color style property.
	/// </summary>
	internal class ColorStyleBinding : StructStyleProperty<Color>
	{
		public ColorStyleBinding(string name) : base(name)
		{
		}
		public override void ResolveFromStyle(ICustomStyle style)
		{
			// A missing custom property clears the value to null rather than keeping an earlier
			// one, so removing the style rule resets it.
			if (style.TryGetValue(styleProperty, out Color value))
			{
				SetNullableValue(value);
			}
			else
			{
				SetNullableValue(null);
			}
		}
	}
	/// <summary>
	/// Style binding that resolves a custom float style property.
	/// </summary>
	internal class FloatStyleBinding : StructStyleProperty<float>
	{
		public FloatStyleBinding(string name) : base(name)
		{
		}
		public override void ResolveFromStyle(ICustomStyle style)
		{
			// Same rule as the color binding: an absent property sets null.
			if (style.TryGetValue(styleProperty, out float value))
			{
				SetNullableValue(value);
			}
			else
			{
				SetNullableValue(null);
			}
		}
	}
}
