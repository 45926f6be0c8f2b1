/*
 * Declares part of the Windows Firewall COM interfaces and enums so that managed code can call
 * them through COM interop. Each interface is matched to its COM counterpart by its Guid and
 * TypeIdentifier attributes, and each member by its DispId, so those values and the declared
 * member types must not change. Firewall state is reached through INetFwMgr.LocalPolicy, then
 * INetFwPolicy.CurrentProfile, then INetFwProfile.FirewallEnabled. Rules are reached through
 * INetFwPolicy2.Rules, whose collection adds, removes and enumerates rule objects.
 */
using System;
using System.Runtime.InteropServices;

namespace NetFwTypeLib 
{
    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    [ComImport()]

    [TypeIdentifier]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }


    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    [ComImport()]
    [TypeIdentifier]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport()]
    [TypeIdentifier]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    public interface INetFwPolicy2
    {
        /// <summary>
        /// CurrentProfileTypes comes back as a plain int that holds the active profile types as bit
        /// flags.
        /// </summary>
        int CurrentProfileTypes
        {
            [DispId(1)]
            get;
        }
        INetFwRules Rules
        {
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    [ComImport()]
    [TypeIdentifier]
    public interface INetFwProfile
    {
        [DispId(2)]
        bool FirewallEnabled
        {
            [DispId(2)]
            get;
            [param: In]
            [DispId(2)]
            set;
        }
    }

   /// <summary>
   /// Exposes only a rule's name, local ports and direction; LocalPorts is a string such as 80,443
   /// or a range such as 5000-5010.
   /// </summary>
   [ComImport()]
   [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [TypeIdentifier]
    public interface INetFwRule
    {

        [DispId(1)]
        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
            [DispId(1)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(6)]
        string LocalPorts
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(6)]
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
    }

   [ComImport()]
   [Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C")]
    [TypeIdentifier]
    public interface INetFwRule2 : INetFwRule
    {
       /// <summary>
       /// INetFwRule2 redeclares the inherited Name, LocalPorts and Direction with new and the same
       /// DispIds, so they reach the same COM properties through either interface.
       /// </summary>
       new string Name
       {
            [return: MarshalAs(UnmanagedType.BStr)]
           [DispId(1)]
           get;
           [DispId(1)]
           [param: In]
           [param: MarshalAs(UnmanagedType.BStr)]
           set;
       }
       /// <summary>
       /// Protocol is the IP protocol number, for example 6 for TCP or 17 for UDP.
       /// </summary>
       [DispId(5)]
       int Protocol
       {
           [DispId(5)]
           get;
           [DispId(5)]
           [param: In]
           set;
       }
       new string LocalPorts
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(6)]
            get;
            [DispId(6)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
       new NET_FW_RULE_DIRECTION_ Direction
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
       /// <summary>
       /// Profiles is a bit mask of the firewall profiles the rule applies to.
       /// </summary>
       [DispId(16)]
       int Profiles
       {
           [DispId(16)]
           get;
           [DispId(16)]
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
    
        [ComImport()]
        [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
        [TypeIdentifier]
        public interface INetFwRules : System.Collections.IEnumerable
        {
            /// <summary>
            /// Add takes an INetFwRule, so an INetFwRule2 with its extra settings can be passed
            /// directly; Remove deletes a rule by its name.
            /// </summary>
            [DispId(2)]
            void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
            [DispId(3)]
            void Remove([In, MarshalAs(UnmanagedType.BStr)] string Name);
            /// <summary>
            /// DispId -4 is the standard COM enumerator member. The custom marshaler wraps the
            /// returned enumerator, so a foreach over the collection yields each rule as an object
            /// to be cast to INetFwRule.
            /// </summary>
            [DispId(-4)]
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
            new System.Collections.IEnumerator GetEnumerator();
        }

    
        [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
        public enum NET_FW_ACTION_
        {

            /// <summary>
            /// The MAX members mark the upper bound of each range and are not values to assign.
            /// </summary>
            NET_FW_ACTION_BLOCK = 0,
            NET_FW_ACTION_ALLOW = 1,
            NET_FW_ACTION_MAX = 2
        }

        [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
        public enum NET_FW_RULE_DIRECTION_
        {

            /// <summary>
            /// Direction numbering starts at 1: inbound is 1 and outbound is 2, with MAX as the
            /// bound.
            /// </summary>
            NET_FW_RULE_DIR_IN = 1,
            NET_FW_RULE_DIR_OUT = 2,
            NET_FW_RULE_DIR_MAX = 3
        }
}
