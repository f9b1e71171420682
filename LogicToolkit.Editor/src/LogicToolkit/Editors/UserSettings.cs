/*
 * Holds per-project editor preferences for the Logic Toolkit windows: side panel and viewer sizes,
 * selected tabs, live tracking, the debug graph option, the IMGUI field width and the chosen
 * generation assembly. As a ScriptableSingleton with a FilePath attribute, the single instance is
 * loaded by Unity from a file under the project folder and written back there. Each setter
 * compares the new value with the current one and returns at once when they are equal. Otherwise
 * it stores the value and saves immediately, so callers never need a separate save step.
 */
using LogicToolkit;
using UnityEditor;
using UnityEngine;
using LogicToolkit.Editors.Generator;

namespace LogicToolkit.Editors
{
	/// <summary>
	/// The ProjectFolder location resolves the path from the project root, which puts the file
	/// outside the Assets folder.
	/// </summary>
	[FilePath("UserSettings/Logic Toolkit/UserSettings.asset", FilePathAttribute.Location.ProjectFolder)]
	class UserSettings : ScriptableSingleton<UserSettings>
	{
		[SerializeField]
		private bool _OpenedSidePanel = true;
		/// <summary>
		/// The float size fields start at 0 until their setter is first called.
		/// </summary>
		[SerializeField]
		private float _SidePanelWidth;
		[SerializeField]
		private SidePanelTabType _SidePanelTabType = SidePanelTabType.Graphs;
		[SerializeField]
		private BlackboardSource _BlackboardTabType = BlackboardSource.Local;
		[SerializeField]
		private SelectScriptTabType _SelectScriptTabType = SelectScriptTabType.Scripts;
		[SerializeField] 
		private float _GraphTreePanelHeight;
		[SerializeField] 
		private float _SidePanelFooterHeight;
		[SerializeField]
		private float _GeneratorSidePanelWidth;
		[SerializeField]
		private bool _LiveTracking = true;
		
		[SerializeField]
		private float _DataLinkViewerSidePanelWidth;
		[SerializeField]
		private float _DataLinkViewerReferencedSourcesHeight;

		[SerializeField]
		private bool _DebugGraphOpen = true;

		/// <summary>
		/// Starts at 200, which lies inside the 100–300 range that the settings page clamps to.
		/// </summary>
		[SerializeField]
		private int _IMGUIFieldWidth = 200;

		/// <summary>
		/// Null until first set; the setter compares strings by value, so assigning an equal string
		/// causes no save.
		/// </summary>
		[SerializeField]
		private string _SelectedGenerateAssembly;

    #region Properties

    public bool GetOpenedSidePanel() => _OpenedSidePanel;

    public void SetOpenedSidePanel(bool value)
    {
      if(_OpenedSidePanel == value)
        return;

      _OpenedSidePanel = value;
      Save();
    }

    public float GetSidePanelWidth() => _SidePanelWidth;

    public void SetSidePanelWidth(float value)
    {
      // Floats are compared exactly, so any difference at all triggers a write; setting 250 and
      // then 250.0001 saves twice.
      if(_SidePanelWidth == value)
        return;

      _SidePanelWidth = value;
      Save();
    }

    public SidePanelTabType GetSidePanelTabType() => _SidePanelTabType;

    public void SetSidePanelTabType(SidePanelTabType value)
    {
      if(_SidePanelTabType == value)
        return;

      _SidePanelTabType = value;
      Save();
    }
    
    public BlackboardSource GetBlackboardTabType() => _BlackboardTabType;

    public void SetBlackboardTabType(BlackboardSource value)
    {
      if(_BlackboardTabType == value)
        return;

      _BlackboardTabType = value;
      Save();
    }
    
    public SelectScriptTabType GetSelectScriptTabType() => _SelectScriptTabType;

    public void SetSelectScriptTabType(SelectScriptTabType value)
    {
      if(_SelectScriptTabType == value)
        return;

      _SelectScriptTabType = value;
      Save();
    }

    public float GetGraphTreePanelHeight() => _GraphTreePanelHeight;

    public void SetGraphTreePanelHeight(float value)
    {
      if(_GraphTreePanelHeight == value)
        return;

      _GraphTreePanelHeight = value;
      Save();
    }

    public float GetSidePanelFooterHeight() => _SidePanelFooterHeight;

    public void SetSidePanelFooterHeight(float value)
    {
      if(_SidePanelFooterHeight == value)
        return;

      _SidePanelFooterHeight = value;
      Save();
    }

    public float GetGeneratorSidePanelWidth() => _GeneratorSidePanelWidth;

    public void SetGeneratorSidePanelWidth(float value)
    {
      if(_GeneratorSidePanelWidth == value)
        return;

      _GeneratorSidePanelWidth = value;
      Save();
    }

    public bool GetLiveTracking() => _LiveTracking;

    public void SetLiveTracking(bool value)
    {
      if(_LiveTracking == value)
        return;

      _LiveTracking = value;
      Save();
    }
    
    public float GetDataLinkViewerSidePanelWidth() => _DataLinkViewerSidePanelWidth;

    public void SetDataLinkViewerSidePanelWidth(float value)
    {
      if(_DataLinkViewerSidePanelWidth == value)
        return;

      _DataLinkViewerSidePanelWidth = value;
      Save();
    }
    
    public float GetDataLinkViewerReferencedSourcesHeight() => _DataLinkViewerReferencedSourcesHeight;

    public void SetDataLinkViewerReferencedSourcesHeight(float value)
    {
      if(_DataLinkViewerReferencedSourcesHeight == value)
        return;

      _DataLinkViewerReferencedSourcesHeight = value;
      Save();
    }

    public bool GetDebugGraphOpen() => _DebugGraphOpen;

    public void SetDebugGraphOpen(bool value)
    {
      if(_DebugGraphOpen == value)
        return;

      _DebugGraphOpen = value;
      Save();
    }

    public int GetIMGUIFieldWidth() => _IMGUIFieldWidth;

    public void SetIMGUIFieldWidth(int value)
    {
      if(_IMGUIFieldWidth == value)
        return;

      _IMGUIFieldWidth = value;
      Save();
    }
    
    public string GetSelectedGenerateAssembly() => _SelectedGenerateAssembly;

    public void SetSelectedGenerateAssembly(string value)
    {
      if (_SelectedGenerateAssembly == value)
	      return;

      _SelectedGenerateAssembly = value;
      Save();
    }

    #endregion
    
    #region Methods

    /// <summary>
    /// Passing true writes the file as text; every setter calls this parameterless overload.
    /// </summary>
    private void Save()
    {
	    base.Save(true);
    }

    #endregion
    
	}
        
}
