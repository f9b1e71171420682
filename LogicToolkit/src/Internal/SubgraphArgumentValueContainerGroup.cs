/*
 * Concrete Id-keyed lists of input and output arguments, read by SubGraphCaller through
 * TryGetById, Count and GetAt.
 */
using System;
using Core;
using LogicToolkit;
using UnityEngine;

namespace Internal
{
    [Serializable]
    internal class InputArgumentList : IdentifiedList<UniqueId, InputArgument>
    {
    }

    [Serializable]
    internal class OutputArgumentList : IdentifiedList<UniqueId, OutputArgument> 
    {
    }
}
