/*
 * Lets a ColorHighlight drive an element's background color. The target is the resolved style,
 * applying writes an inline value, and reset clears that inline value.
 */
using Metadata;

using UnityEngine;
using UnityEngine.UIElements;

namespace Reflection
{
	class BackgroundColorBinding : ColorHighlight
	{
		readonly VisualElement m_ve;

		public BackgroundColorBinding(VisualElement ve)
		{
			m_ve = ve;
		}

		protected override Color GetTargetColor()
		{
			return m_ve.resolvedStyle.backgroundColor;
		}

		protected override void ResetColor()
		{
			m_ve.style.backgroundColor = StyleKeyword.Null;
		}

		public override void ApplyColor(Color color)
		{
			m_ve.style.backgroundColor = color;
		}
	}
}
