/*
 * Declares COM interop types for the Windows Firewall rule API. A rule has a name, application,
 * protocol, local ports, direction, enabled flag and action. The rules collection can be
 * enumerated and lets rules be added, or removed by name. The policy object exposes that
 * collection. A caller reaches the rules through INetFwPolicy2.Rules, then adds a configured
 * INetFwRule or removes one by its name. Each member carries a DispId for the dual interface's
 * dispatch side, and strings are marshalled as BSTRs.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// TypeIdentifier marks this as an embedded interop type, matched to the library's own type by
    /// its Guid rather than by assembly identity.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), TypeIdentifier]
    public interface INetFwRule
    {
        /// <summary>
        /// Each accessor repeats the property's DispId so getter and setter dispatch to the same
        /// COM property.
        /// </summary>
        [DispId(1)]
        string Name
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(3)]
        string ApplicationName
        {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(3)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(5)]
        int Protocol
        {
            [DispId(5)]
            get;
            [DispId(5)]
            [param: In]
            set;
        }

        [DispId(6)]
        string LocalPorts
        {
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(6)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(11)]
        NET_FW_RULE_DIRECTION_ Direction
        {
            [DispId(11)]
            get;
            [DispId(11)]
            [param: In]
            set;
        }

        [DispId(14)]
        bool Enabled
        {
            [DispId(14)]
            get;
            [DispId(14)]
            [param: In]
            set;
        }

        [DispId(18)]
        NET_FW_ACTION_ Action
        {
            [DispId(18)]
            get;
            [DispId(18)]
            [param: In]
            set;
        }
    }


    /// <summary>
    /// By declaration order, block is 0, allow is 1 and MAX is 2, so the order of these members
    /// must not change.
    /// </summary>
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK,
        NET_FW_ACTION_ALLOW,
        NET_FW_ACTION_MAX
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
    public enum NET_FW_RULE_DIRECTION_
    {
        /// <summary>
        /// Directions start at 1, so the default value 0 of this enum is neither in nor out, and
        /// MAX becomes 3.
        /// </summary>
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX
    }

    /// <summary>
    /// Inheriting IEnumerable lets a foreach walk the rules held by the COM collection.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), TypeIdentifier]
    public interface INetFwRules : IEnumerable
    {
        [DispId(2)]
        void Add([In][MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        /// <summary>
        /// Removal goes by the rule's name string, not by a rule object.
        /// </summary>
        [DispId(3)]
        void Remove([In][MarshalAs(UnmanagedType.BStr)] string Name);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("98325047-C671-4174-8D81-DEFCD3F03186"), TypeIdentifier]
    public interface INetFwPolicy2
    {
        [DispId(7)]
        INetFwRules Rules
        {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
