/*
 * Generic base for reroute nodes holding a single port of type TReroutePort. Its static members
 * give the port's serialized field name and a StringTable key.
 */
using System;
using System.Runtime.CompilerServices;
using Core;
using Internal;
using EncodedStrings;
using UnityEngine;

namespace LogicToolkit
{
    [DisallowTypes(new Type[] {})][FixedTitleName("")][NodeTag][UssClass("reroute-node")][ClassOnly]
    internal abstract class RerouteNode<TReroutePort> : OrganizeNodeBase where TReroutePort : IReroutePort
    {
        [SerializeField]
        internal TReroutePort _ReroutePort;
        internal static string PortFieldName() => nameof(_ReroutePort);

        internal static string RerouteKey()
        {
            return StringTable.GetString117();
        }
    }
}
