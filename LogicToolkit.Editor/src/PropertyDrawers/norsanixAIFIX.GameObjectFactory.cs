/*
 * Creates a GameObject named after a component type's menu name, with that component already
 * added, and places it with an optional parent.
 */
using System;
using UnityEditor;
using UnityEngine;
using LogicToolkit.Editors;

namespace PropertyDrawers
{
    static class GameObjectFactory
    {
        public static GameObject CreateTypeGameObject(Type initialComponent, GameObject parentGameObject = null)
        {
            // Prepare the name.
            TypeMenuInfo typeInfo = TypeMenuInfo.Get(initialComponent);
            string name = typeInfo.TypeName;

            // ObjectFactory creates the object with the given component added and records the
            // creation for undo.
            GameObject gameObject = ObjectFactory.CreateGameObject(name, initialComponent);
            ObjectFactory.PlaceGameObject(gameObject, parentGameObject);

            return gameObject;
        }
    }
}
