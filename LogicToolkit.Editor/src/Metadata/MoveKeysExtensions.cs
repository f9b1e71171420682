/*
 * Turns a set of movement key flags into a unit-step direction vector on each axis.
 */
using LogicToolkit.Editors;

using UnityEngine;
using UnityEngine.UIElements;

namespace Metadata
{
    static class MoveKeysExtensions
    {
        /// <summary>
        /// Up lowers y, following the downward y axis of UI Toolkit. Opposite keys cancel out, so
        /// Up plus Down gives y = 0. Diagonals are not normalized: Up plus Right gives (1,-1).
        /// </summary>
        public static Vector2 ToDirection(this MoveKeys keys)
        {
            Vector2 displacement = Vector2.zero;

            if ((keys & MoveKeys.Up) != 0)
            {
                displacement.y--;
            }

            if ((keys & MoveKeys.Down) != 0)
            {
                displacement.y++;
            }

            if ((keys & MoveKeys.Left) != 0)
            {
                displacement.x--;
            }

            if ((keys & MoveKeys.Right) != 0)
            {
                displacement.x++;
            }

            return displacement;
        }
    }
}
