/*
 * Adds Logic Behavior and Logic Player entries under the GameObject/Logic Toolkit menu, both at
 * priority 10. Each creates an object for its component type through GameObjectFactory.
 */
using LogicToolkit;
using LogicToolkit.UnityEditorBridge;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace PropertyDrawers
{
    static class GameObjectMenuItems
    {
        const string MENU_PATH = "GameObject/Logic Toolkit/";

        [MenuItem(MENU_PATH + "Logic Behavior", false, 10)]
        static void MenuCreateCustomGraph(MenuCommand menuCommand)
        {
            // The parent is the menu context when that context is a GameObject; otherwise it is
            // null.
            var parent = menuCommand.context as GameObject;
            GameObjectFactory.CreateTypeGameObject(typeof(LogicBehavior), parent);
        }

        [MenuItem(MENU_PATH + "Logic Player", false, 10)]
        static void MenuCreateEventGraph(MenuCommand menuCommand)
        {
            var parent = menuCommand.context as GameObject;
            GameObjectFactory.CreateTypeGameObject(typeof(LogicPlayer), parent);
        }
    }
}
