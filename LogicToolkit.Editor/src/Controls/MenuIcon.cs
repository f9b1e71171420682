/*
 * An image that offers a dropdown menu through the toolbar menu element interface.
 */
using UnityEditor.UIElements;

using UnityEngine.UIElements;

namespace Controls
{
    internal class MenuIcon : Image, IToolbarMenuElement
    {
        private readonly DropdownMenu m_Menu;

        public DropdownMenu menu
        {
            get => this.m_Menu;
        }
    }
}
