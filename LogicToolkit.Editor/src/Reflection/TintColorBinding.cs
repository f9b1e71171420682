/*
 * Lets a ColorHighlight drive an Image's tint, using tintColor as the target. Reset writes the
 * base class's CurrentColor back rather than clearing a style.
 */
using Metadata;

using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
	class TintColorBinding : ColorHighlight
	{
		readonly Image m_image;

		public TintColorBinding(Image image)
		{
			m_image = image;
		}

		protected override Color GetTargetColor()
		{
			return m_image.tintColor;
		}

		protected override void ResetColor()
		{
			m_image.tintColor = CurrentColor;
		}

		public override void ApplyColor(Color color)
		{
			m_image.tintColor = color;
		}
	}
}
