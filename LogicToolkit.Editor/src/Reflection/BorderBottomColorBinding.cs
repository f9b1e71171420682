/*
 * Lets a ColorHighlight drive an element's bottom border color. The target is the resolved style,
 * applying writes an inline value, and reset clears that inline value.
 */
using Metadata;

using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
	class BorderBottomColorBinding : ColorHighlight
	{
		readonly VisualElement m_ve;

		public BorderBottomColorBinding(VisualElement ve)
		{
			m_ve = ve;
		}

		protected override Color GetTargetColor()
		{
			return m_ve.resolvedStyle.borderBottomColor;
		}

		protected override void ResetColor()
		{
			m_ve.style.borderBottomColor = StyleKeyword.Null;
		}

		public override void ApplyColor(Color color)
		{
			m_ve.style.borderBottomColor = color;
		}
	}
}
