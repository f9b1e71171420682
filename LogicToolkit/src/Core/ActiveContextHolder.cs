/*
 * Holds one shared context and reports an active context only when it is set and its IsEnabled()
 * returns true.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Core
{
    static class ActiveContextHolder
    {
        static internal IFlagged activeContext;
        static public bool HasActiveContext() => activeContext?.IsEnabled() == true;
    }
}
