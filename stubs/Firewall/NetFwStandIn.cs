// STAND-IN for the Windows Firewall COM objects (HNetCfg.FwMgr, HNetCfg.FwPolicy2, HNetCfg.FWRule):
// there is no COM and no Windows Firewall here. These classes carry the coclass names of the
// NetFwTypeLib interop and implement its interfaces (004 NetFwTypeLib/lib.cs) with the members the
// code calls. The firewall's on/off state and its rules are kept in firewall.standin.txt beside the
// program, so a change made by one run is read back by the next.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace NetFwTypeLib
{
    internal static class FirewallStandInStore
    {
        internal static string StatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "firewall.standin.txt");

        internal static bool Enabled;
        internal static List<NetFwRule> Rules = new List<NetFwRule>();

        internal static void Load()
        {
            Enabled = true;
            Rules = new List<NetFwRule>();
            if (!File.Exists(StatePath))
                return;
            foreach (string line in File.ReadAllLines(StatePath))
            {
                string[] f = line.Split('|');
                if (f[0].Equals("enabled"))
                    Enabled = f[1].Equals("1");
                else if (f[0].Equals("rule") && f.Length == 8)
                    Rules.Add(new NetFwRule
                    {
                        Name = f[1], Protocol = int.Parse(f[2]), LocalPorts = f[3],
                        Direction = (NET_FW_RULE_DIRECTION_)int.Parse(f[4]), Action = (NET_FW_ACTION_)int.Parse(f[5]),
                        Enabled = f[6].Equals("1"), Profiles = int.Parse(f[7])
                    });
            }
        }

        internal static void Save()
        {
            List<string> lines = new List<string> { "enabled|" + (Enabled ? "1" : "0") };
            foreach (NetFwRule r in Rules)
                lines.Add(string.Join("|", "rule", r.Name, r.Protocol, r.LocalPorts, (int)r.Direction, (int)r.Action, r.Enabled ? "1" : "0", r.Profiles));
            File.WriteAllLines(StatePath, lines);
        }
    }

    /// <summary>HNetCfg.FwMgr: LocalPolicy.CurrentProfile.FirewallEnabled.</summary>
    public class NetFwMgr : INetFwMgr, INetFwPolicy, INetFwProfile
    {
        public INetFwPolicy LocalPolicy { get { return this; } }
        public INetFwProfile CurrentProfile { get { return this; } }
        public bool FirewallEnabled
        {
            get { FirewallStandInStore.Load(); return FirewallStandInStore.Enabled; }
            set { FirewallStandInStore.Load(); FirewallStandInStore.Enabled = value; FirewallStandInStore.Save(); }
        }
    }

    /// <summary>HNetCfg.FwPolicy2: the active profiles (domain 1, private 2, public 4) and the rules.</summary>
    public class NetFwPolicy2 : INetFwPolicy2, INetFwRules
    {
        public int CurrentProfileTypes { get { return 2; } }
        public INetFwRules Rules { get { return this; } }

        public void Add(INetFwRule rule)
        {
            INetFwRule2 r = (INetFwRule2)rule;
            FirewallStandInStore.Load();
            FirewallStandInStore.Rules.Add(new NetFwRule
            {
                Name = r.Name, Protocol = r.Protocol, LocalPorts = r.LocalPorts, Direction = r.Direction,
                Action = r.Action, Enabled = r.Enabled, Profiles = r.Profiles
            });
            FirewallStandInStore.Save();
        }

        public void Remove(string Name)
        {
            FirewallStandInStore.Load();
            FirewallStandInStore.Rules.RemoveAll(r => r.Name.Equals(Name));
            FirewallStandInStore.Save();
        }

        public IEnumerator GetEnumerator()
        {
            FirewallStandInStore.Load();
            return FirewallStandInStore.Rules.GetEnumerator();
        }
    }

    /// <summary>HNetCfg.FWRule: one firewall rule.</summary>
    public class NetFwRule : INetFwRule2
    {
        public string Name { get; set; }
        public int Protocol { get; set; }
        public string LocalPorts { get; set; }
        public NET_FW_RULE_DIRECTION_ Direction { get; set; }
        public bool Enabled { get; set; }
        public int Profiles { get; set; }
        public NET_FW_ACTION_ Action { get; set; }
    }
}
