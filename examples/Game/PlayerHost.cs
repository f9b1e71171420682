using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LogicToolkit;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace Game
{
    /// <summary>
    /// What the Unity player does for this example: starts the engine on the example's Assets/,
    /// loads a scene, puts the asset on a GameObject and runs frames. Program and the tests use it.
    /// </summary>
    public static class PlayerHost
    {
        /// <summary>The folder that holds Assets/: the current directory if it has one, else this project's folder.</summary>
        public static string FindProjectFolder()
        {
            var current = Directory.GetCurrentDirectory();
            if (Directory.Exists(Path.Combine(current, "Assets"))) return current;
            return typeof(PlayerHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(attribute => attribute.Key == "ProjectFolder").Value;
        }

        /// <summary>
        /// Starts the engine (RuntimeInitializeOnLoad methods), loads a new scene and makes the player of
        /// the asset: a GameObject with a LogicPlayer for a LogicAsset, or a copy of a GameObject asset
        /// that carries a LogicPlayer or LogicBehavior.
        /// </summary>
        public static LogicPlayerBase Start(string assetPath)
        {
            AssetFiles.ProjectFolder = FindProjectFolder();
            Engine.Start();
            Engine.LoadScene("Main");

            switch (AssetFiles.Load(assetPath))
            {
                case LogicAsset logicAsset:
                    // As a game script does: add the player, give it the asset and play it.
                    var player = new GameObject(logicAsset.name).AddComponent<LogicPlayer>();
                    player.Asset = logicAsset;
                    player.Play();
                    return player;
                case GameObject prefab:
                    return Object.Instantiate(prefab).GetComponent<LogicPlayerBase>();
                case null:
                    throw new FileNotFoundException($"There is no asset at '{assetPath}' in {AssetFiles.ProjectFolder}.");
                case var other:
                    throw new ArgumentException($"'{assetPath}' holds a {other.GetType().Name}, not a LogicAsset or a GameObject.");
            }
        }

        /// <summary>Starts the asset's player and runs the frames; returns the player.</summary>
        public static LogicPlayerBase Play(string assetPath, int frames)
        {
            var player = Start(assetPath);
            Engine.RunFrames(frames);
            return player;
        }
    }
}
