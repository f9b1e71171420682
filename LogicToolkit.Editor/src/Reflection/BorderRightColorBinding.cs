/*
 * Lets a ColorHighlight drive an element's right border color. The target is the resolved style,
 * applying writes an inline value, and reset clears that inline value.
 */
using Metadata;

using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
	class BorderRightColorBinding : ColorHighlight
	{
		readonly VisualElement m_ve;

		public BorderRightColorBinding(VisualElement ve)
		{
			m_ve = ve;
		}

		protected override Color GetTargetColor()
		{
			return m_ve.resolvedStyle.borderRightColor;
		}

		protected override void ResetColor()
		{
			m_ve.style.borderRightColor = StyleKeyword.Null;
		}

		public override void ApplyColor(Color color)
		{
			m_ve.style.borderRightColor = color;
		}
	}
}
