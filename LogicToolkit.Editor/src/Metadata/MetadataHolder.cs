/*
 * Serializable base class that gives each derived metadata object one settable MetadataCache
 * reference.
 */
using System;
using System.Diagnostics;
using LogicToolkit.Editors;

namespace Metadata
{
    [Serializable]
    abstract class MetadataHolder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        MetadataCache _Cache;

        public MetadataCache GetMetadataCache() => _Cache;

        public void SetMetadataCache(MetadataCache value) => _Cache = value;
    }
}
