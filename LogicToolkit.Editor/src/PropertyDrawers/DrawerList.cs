/*
 * Holds the drawers created for one field's constant attributes, in the order they were added.
 * AddDrawer looks up the drawer class registered for each attribute type, creates it and fills its
 * field and attribute data; CurrentDrawer exposes the drawer at _Index.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Controls;
using LogicToolkit;
using LogicToolkit.Editors;
using Reflection;

namespace PropertyDrawers
{
    internal class DrawerList
    {
        /// <summary>
        /// Not changed anywhere in this class, so it stays 0 and CurrentDrawer is the first drawer
        /// added.
        /// </summary>
        private int _Index;
        private List<ConstantPropertyDrawer> _Drawers = null;

        public bool HasDrawer => CurrentDrawer != null;

        public ConstantPropertyDrawer CurrentDrawer
        {
            get
            {
                if (_Drawers == null || _Index >= _Drawers.Count)
                {
                    return null;
                }
                return _Drawers[_Index];
            }
        }

        /// <summary>
        /// True only while no drawer has been added, because the list is created lazily on the
        /// first successful add.
        /// </summary>
        public bool HasNoDrawers => _Drawers == null;

        public void AddDrawer(ConstantPropertyAttribute attribute, FieldInfo parentFieldInfo, FieldInfo fieldInfo)
        {
            AddDrawer(attribute.GetType(), parentFieldInfo, fieldInfo, attribute);
        }

        /// <summary>
        /// Attribute types with no registered drawer class are skipped silently and leave the list
        /// untouched.
        /// </summary>
        public void AddDrawer(Type attributeType, FieldInfo parentFieldInfo, FieldInfo fieldInfo, ConstantPropertyAttribute attribute)
        {
            Type drawerType = TypeAttributeCache<ConstantDrawerAttribute, ConstantPropertyDrawer>.GetAttributedType(attributeType);
            if (drawerType != null)
            {
                ConstantPropertyDrawer drawer = (ConstantPropertyDrawer)Activator.CreateInstance(drawerType);
                drawer.ParentFieldData = parentFieldInfo;
                drawer.FieldData = fieldInfo;
                drawer.AttributeData = attribute;
                if (_Drawers == null)
                {
                    _Drawers = new List<ConstantPropertyDrawer>();
                }
                _Drawers.Add(drawer);
            }
        }
    }
}
