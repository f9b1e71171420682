// Stand-in for Unity: lets the editor stand-in (assembly UnityEditor) build on UIElements' internal members, as Unity's own editor does.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEditor")]
