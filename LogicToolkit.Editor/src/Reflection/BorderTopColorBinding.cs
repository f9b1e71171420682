/*
 * Lets a ColorHighlight drive an element's top border color. The target is the resolved style,
 * applying writes an inline value, and reset clears that inline value.
 */
using Metadata;

using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
	class BorderTopColorBinding : ColorHighlight
	{
		readonly VisualElement m_ve;

		public BorderTopColorBinding(VisualElement ve)
		{
			m_ve = ve;
		}

		protected override Color GetTargetColor()
		{
			return m_ve.resolvedStyle.borderTopColor;
		}

		protected override void ResetColor()
		{
			m_ve.style.borderTopColor = StyleKeyword.Null;
		}

		public override void ApplyColor(Color color)
		{
			m_ve.style.borderTopColor = color;
		}
	}
}
