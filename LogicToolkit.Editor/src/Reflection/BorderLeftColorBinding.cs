/*
 * Lets a ColorHighlight drive an element's left border color. The target is the resolved style,
 * applying writes an inline value, and reset clears that inline value.
 */
using Metadata;

using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
	class BorderLeftColorBinding : ColorHighlight
	{
		readonly VisualElement m_ve;

		public BorderLeftColorBinding(VisualElement ve)
		{
			m_ve = ve;
		}

		protected override Color GetTargetColor()
		{
			return m_ve.resolvedStyle.borderLeftColor;
		}

		protected override void ResetColor()
		{
			m_ve.style.borderLeftColor = StyleKeyword.Null;
		}

		public override void ApplyColor(Color color)
		{
			m_ve.style.borderLeftColor = color;
		}
	}
}
