using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using PropertyDrawers;
using Controls;

namespace LogicToolkit.Editors
{
    // LTU-757: Source for creating nodes. One instance is shared among all exiting nodes.
    public abstract class TypeMenuCreator
    {
        /// <summary>
        /// Holds one creator per node type and is shared by all callers; a null entry records that
        /// no creator exists, so the attribute lookup runs only once per type.
        /// </summary>
        static Dictionary<Type, TypeMenuCreator> creators = new Dictionary<Type, TypeMenuCreator>();

        #region Implementation of TypeMenuCreator
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private AdvancedMenu m_Menu;

        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private GraphEditor m_GraphEditor;
		  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		  private Type m_Type;

		  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		  private FieldAssignor m_FieldAssignor;

		  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		  private Boolean m_Connectable;

		  public AdvancedMenu Menu
		  {
			  get { return m_Menu; }
			  private set { m_Menu = value; }
		  }

		  public GraphEditor GraphEditor
		  {
			  get { return m_GraphEditor; }
			  private set { m_GraphEditor = value; }
		  }

		  public Type Type
		  {
			  get { return m_Type; }
			  private set { m_Type = value; }
		  }

		  public FieldAssignor FieldAssignor
		  {
			  get { return m_FieldAssignor; }
			  private set { m_FieldAssignor = value; }
		  }

		  public bool Connectable
		  {
			  get { return m_Connectable; }
			  private set { m_Connectable = value; }
		  }

		  /// <summary>
		  /// Adds menu to context menu. Returns true if menu was added; otherwise returns false.
		  /// </summary>
		  /// <remarks>
		  /// Should probably be protected but since there aren't any other derived classes let it be internal at the moment.
		  /// </remarks>
		  internal async Task<bool> BuildMenuAsync(GraphEditor graphEditor, AdvancedMenu menu, Type type, FieldAssignor fieldAssignor, bool connectable)
		  {
			  // State is overwritten on every build because the instance is shared; overlapping
			  // async builds on one creator would see each other's values.
			  Menu = menu;
			  GraphEditor = graphEditor;
			  Type = type;
			  FieldAssignor = fieldAssignor;
			  Connectable = connectable;

			  // Optional async initialisation runs before AddMenus, so derived creators can rely
			  // on loaded data there.
			  if (this is IAsyncInitializable populate)
			  {
				  await populate.InitializeAsync();
			  }

			  return AddMenus();
		  }
		  #endregion

		  #region Creation
		  /// <summary>
		  /// Returns menu controller for a specific <paramref name="type"/>. If none was found return null.
		  /// </summary>
		  internal static TypeMenuCreator GetOrCreate(Type type)
		  {
			  TypeMenuCreator nodeMenuCreator = null;
			  // The first lookup of a type stores its result, even null, so later calls return the
			  // cached value without scanning attributes.
			  if (creators.TryGetValue(type, out nodeMenuCreator) == false)
			  {
				  Type nodeMenuCreatorType = TypeAttributeCache<CustomTypeMenuCreator, TypeMenuCreator>.GetAttributedType(type);

				  if (nodeMenuCreatorType != null)
				  {
					  // Instantiation needs a public parameterless constructor on the attributed
					  // creator type.
					  nodeMenuCreator = Activator.CreateInstance(nodeMenuCreatorType) as TypeMenuCreator;
				  }

				  creators.Add(type, nodeMenuCreator);
			  }

			  return nodeMenuCreator;
		  }
		  #endregion

		  /// <summary>
		  /// Returns true to indicate that the <paramref name="fieldAssignor"/> target type is acceptable by this instance.
		  /// </summary>
		  public abstract bool IsAcceptableAssignor(FieldAssignor fieldAssignor);

		  /// <summary>
		  /// Adds menu items to the menu.
		  /// Returns true if any menus were added; otherwise returns false.
		  /// </summary>
		  protected abstract bool AddMenus();
    }
}
