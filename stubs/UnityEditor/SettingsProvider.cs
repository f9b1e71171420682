// Stand-in for Unity's UnityEditor.SettingsProvider / SettingsService: pages of the Project Settings and
// Preferences windows, made by the [SettingsProvider] methods of the loaded assemblies. Opening a page
// opens the settings window and activates the page in its root element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor.StandIn;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public enum SettingsScope
    {
        User,
        Project,
    }

    public class SettingsProvider
    {
        public SettingsProvider(string path, SettingsScope scopes, IEnumerable<string> keywords = null)
        {
            settingsPath = path;
            scope = scopes;
            this.keywords = new HashSet<string>(keywords ?? Enumerable.Empty<string>());
            label = string.IsNullOrEmpty(path) ? string.Empty : path.Substring(path.LastIndexOf('/') + 1);
        }

        public string settingsPath { get; set; }

        public SettingsScope scope { get; }

        public string label { get; set; }

        public HashSet<string> keywords { get; set; }

        public Action<string, VisualElement> activateHandler { get; set; }

        public Action deactivateHandler { get; set; }

        public Action<string> guiHandler { get; set; }

        public virtual void OnActivate(string searchContext, VisualElement rootElement) => activateHandler?.Invoke(searchContext, rootElement);

        public virtual void OnDeactivate() => deactivateHandler?.Invoke();

        public virtual void OnGUI(string searchContext) => guiHandler?.Invoke(searchContext);

        public virtual bool HasSearchInterest(string searchContext) =>
            string.IsNullOrEmpty(searchContext) || keywords.Any(k => k.IndexOf(searchContext, StringComparison.OrdinalIgnoreCase) >= 0);

        /// <summary>
        /// This Repaint does nothing, while Unity's SettingsProvider.Repaint asks the settings
        /// window that shows the page to redraw.
        /// </summary>
        public void Repaint() { }
    }

    /// <summary>The Project Settings / Preferences window: shows one provider's page.</summary>
    public sealed class SettingsWindow : EditorWindow
    {
        internal SettingsProvider m_Provider;

        /// <summary>The provider whose page is shown.</summary>
        public SettingsProvider provider => m_Provider;

        internal void Select(SettingsProvider provider)
        {
            if (m_Provider == provider) return;
            m_Provider?.OnDeactivate();
            rootVisualElement.Clear();
            m_Provider = provider;
            if (provider == null) return;
            titleContent = new GUIContent(provider.scope == SettingsScope.Project ? "Project Settings" : "Preferences");
            var page = new VisualElement { name = provider.settingsPath };
            page.style.flexGrow = 1f;
            rootVisualElement.Add(page);
            provider.OnActivate(string.Empty, page);
        }

        void OnDisable()
        {
            m_Provider?.OnDeactivate();
            m_Provider = null;
        }
    }

    public static class SettingsService
    {
        public static event Action settingsProviderChanged;

        static List<SettingsProvider> s_Providers;

        internal static IReadOnlyList<SettingsProvider> Providers
        {
            get
            {
                if (s_Providers != null) return s_Providers;
                s_Providers = new List<SettingsProvider>();
                foreach (var method in EditorAssemblies.MethodsWith<SettingsProviderAttribute>())
                {
                    if (!method.IsStatic || method.GetParameters().Length != 0) continue;
                    try
                    {
                        var result = method.Invoke(null, null);
                        if (result is SettingsProvider provider) s_Providers.Add(provider);
                        else if (result is IEnumerable<SettingsProvider> many) s_Providers.AddRange(many.Where(p => p != null));
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
                return s_Providers;
            }
        }

        public static EditorWindow OpenProjectSettings(string settingsPath = null) => Open(SettingsScope.Project, settingsPath);

        public static EditorWindow OpenUserPreferences(string settingsPath = null) => Open(SettingsScope.User, settingsPath);

        static EditorWindow Open(SettingsScope scope, string settingsPath)
        {
            var window = EditorWindow.GetWindow<SettingsWindow>();
            var provider = Providers.FirstOrDefault(p => p.scope == scope && (settingsPath == null || p.settingsPath == settingsPath))
                           ?? Providers.FirstOrDefault(p => p.scope == scope);
            window.Select(provider);
            return window;
        }

        public static void NotifySettingsProviderChanged()
        {
            s_Providers = null;
            settingsProviderChanged?.Invoke();
        }

        /// <summary>
        /// This does nothing, while Unity's RepaintAllSettingsWindow redraws every open settings
        /// window.
        /// </summary>
        public static void RepaintAllSettingsWindow() { }
    }
}
