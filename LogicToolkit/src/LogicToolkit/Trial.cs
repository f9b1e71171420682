/*
 * Outside the editor, runs a hidden, persistent overlay that shows a trial message and counts down
 * 120 seconds of unscaled time since startup. A hook registered at subsystem registration creates
 * the object on each scene load if none exists. If disabled, the object turns itself back on a
 * frame later, and if destroyed it recreates itself, except once the application is quitting.
 * IsTrialExpired reports true outside the editor once the countdown reaches zero.
 */
using System;
using EncodedStrings;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LogicToolkit
{
   [AddComponentMenu("")]
   internal class Trial : MonoBehaviour
   {
      private static Trial _Instance;
      private static GUIStyle _Style;

      [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
      private static void Initialize()
      {
         SceneManager.sceneLoaded += OnSceneLoaded;
      }

      private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
      {
         EnsureInstance();
      }

      public static void EnsureInstance()
      {
         // In the editor no object is created, and IsTrialExpired always returns false.
         if (!Application.isEditor && _Instance == null)
         {
            var gameObject = new GameObject(StringTable.GetString0(), typeof(Trial))
            {
               hideFlags = HideFlags.HideInHierarchy
            };
            DontDestroyOnLoad(gameObject);
            _Instance = gameObject.GetComponent<Trial>();
         }
      }

      public static bool IsTrialExpired()
      {
         return !Application.isEditor && GetTrialRemainingTime() <= 0.0f;
      }

      private static float GetTrialRemainingTime()
      {
         // Time.unscaledTime counts from startup and ignores timeScale. For example, at 30 s this
         // returns 90; from 120 s on it is zero or negative.
         return 120.0f - Time.unscaledTime;
      }

      private void OnGUI()
      {
         if (_Style == null)
         {
            _Style = new GUIStyle(GUI.skin.label);
            _Style.fontSize = 20;
            _Style.alignment = TextAnchor.LowerRight;
            _Style.fontStyle = FontStyle.Bold;
            _Style.padding = new RectOffset(5, 5, 5, 5);
            _Style.normal.textColor = new Color(1, 1, 1, 0.8f);
         }

         var rect = new Rect(0, 0, Screen.width, Screen.height);
         string message = StringTable.GetString1();
         float trialTime = GetTrialRemainingTime();

         if (trialTime <= 0)
         {
            message += StringTable.GetString2();
         }
         else
         {
            message += string.Format(StringTable.GetString3(), Mathf.Max(trialTime, 0));
         }

         GUI.color = Color.black;
         // Draws the text four times in black at diagonal one-pixel offsets before the white pass,
         // giving an outline that stays readable on any background.
         for (int x = -1; x <= 1; x += 2)
         {
            for (int y = -1; y <= 1; y += 2)
            {
               var offsetRect = rect;
               offsetRect.x += x;
               offsetRect.y += y;
               GUI.Label(offsetRect, message, _Style);
            }
         }

         GUI.color = Color.white;
         GUI.Label(rect, message, _Style);
      }

      private bool _UnloadingScene = false;

      private void OnApplicationQuit()
      {
         // Set so that the disable and destroy following a quit do not revive the object.
         _UnloadingScene = true;
      }

      private async void OnDisable()
      {
         if (_UnloadingScene)
         {
            return;
         }

         await Awaitable.NextFrameAsync();

         if (this != null)
         {
            gameObject.SetActive(true);
            enabled = true;
         }
      }

      private void OnDestroy()
      {
         _Instance = null;

         if (_UnloadingScene)
         {
            return;
         }

         EnsureInstance();
      }
   }
}
