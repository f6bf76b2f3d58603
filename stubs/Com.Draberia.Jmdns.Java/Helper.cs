// Stand-in for the Java side of com.draberia.jmdns.Helper, the JmDNS wrapper that 001 binds and 003's
// OfflineTransferManagerBaseImpl drives (its jar is not in the repository and can't be had). On a
// device the binding's JNI calls reach that Java class; here the Android stand-in sends them to
// Java.Interop.JavaPeerHost.Current, and Install() makes this class answer the ones for
// com/draberia/jmdns/Helper: start advertises the service with its TXT record on
// Makaretu.Dns.Multicast and browses for the same service type, reporting each other instance to the
// HelperListener as JmDNS does (added when seen, changed when resolved to an address and port,
// removed when it says goodbye); stop takes the service off the network. Both return null on success
// and the error's text otherwise. Like JmDNS, an instance name that another device on the network
// already answers for, or probes for at the same time from a lower address, gets a number appended.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Java.Interop;
using Makaretu.Dns;

namespace Com.Draberia.Jmdns.Java
{
    public sealed class Helper
    {
        const string ClassName = "com/draberia/jmdns/Helper";
        const int ProbeMilliseconds = 750;

        static readonly ConditionalWeakTable<IJavaPeerable, Helper> instances = new ConditionalWeakTable<IJavaPeerable, Helper>();

        readonly Dictionary<DomainName, Peer> peers = new Dictionary<DomainName, Peer>();
        MulticastService mdns;
        ServiceDiscovery discovery;
        ServiceProfile profile;
        IHelperListener listener;
        DomainName serviceName;

        /// <summary>Installs the class on this device: the binding's calls for it come here from now on.</summary>
        public static void Install()
        {
            JavaPeerHost.Current = new JavaClass(JavaPeerHost.Current);
        }

        /// <summary>
        /// start(type, name, port, text, listener, browse, address, jmdnsName): advertises the service
        /// on the interface holding the address and, when browse is set, reports the other instances.
        /// </summary>
        string Start(string type, string name, int port, string text, IHelperListener helperListener, bool browse, string address, string jmdnsName)
        {
            try
            {
                var ip = IPAddress.Parse(address);
                var domain = type.TrimEnd('.');
                serviceName = new DomainName(domain.Substring(0, domain.LastIndexOf('.')));
                listener = helperListener;
                mdns = new MulticastService(nics => nics.Where(n => ip.Equals(IPAddress.Any) || n.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(ip)))) { UseIpv6 = false };
                mdns.AnswerReceived += (_, e) => Answered(e.Message);
                discovery = new ServiceDiscovery(mdns);
                discovery.ServiceInstanceShutdown += (_, e) => Removed(e.ServiceInstanceName);
                mdns.Start();

                profile = Probe(name, port, text, ip);
                discovery.Advertise(profile);
                discovery.Announce(profile);
                if (browse)
                {
                    discovery.QueryServiceInstances(serviceName);
                }
                return null;
            }
            catch (Exception e)
            {
                Stop();
                return e.Message;
            }
        }

        string Stop()
        {
            try
            {
                if (profile != null)
                {
                    discovery.Unadvertise(profile);
                }
                discovery?.Dispose();
                mdns?.Stop();
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
            finally
            {
                profile = null;
                discovery = null;
                mdns = null;
                lock (peers)
                {
                    peers.Clear();
                }
            }
        }

        /// <summary>The first of name, name (2), name (3)… for which no one answers.</summary>
        ServiceProfile Probe(string name, int port, string text, IPAddress ip)
        {
            for (var n = 1; ; n++)
            {
                var instance = n == 1 ? name : $"{name} ({n})";
                var candidate = new ServiceProfile(new DomainName(instance), serviceName, (ushort)port, ip.Equals(IPAddress.Any) ? null : new[] { ip });
                var taken = new ManualResetEventSlim();
                EventHandler<MessageEventArgs> answered = (_, e) =>
                {
                    if (e.Message.Answers.Concat(e.Message.AdditionalRecords).Any(r => r.Name == candidate.FullyQualifiedName || r.Name == candidate.HostName))
                        taken.Set();
                };
                // Another device probing for the same name at the same time: the lower address keeps it.
                EventHandler<MessageEventArgs> probed = (_, e) =>
                {
                    if (e.Message.Questions.Any(q => q.Name == candidate.FullyQualifiedName) && e.RemoteEndPoint.Address.GetAddressBytes().AsSpan().SequenceCompareTo(ip.GetAddressBytes()) < 0)
                        taken.Set();
                };
                mdns.AnswerReceived += answered;
                mdns.QueryReceived += probed;
                mdns.SendQuery(candidate.FullyQualifiedName, type: DnsType.SRV);
                var isTaken = taken.Wait(ProbeMilliseconds);
                mdns.AnswerReceived -= answered;
                mdns.QueryReceived -= probed;
                if (!isTaken)
                {
                    var txt = candidate.Resources.OfType<TXTRecord>().Single();
                    txt.Strings.Clear();
                    txt.Strings.Add(text);
                    return candidate;
                }
            }
        }

        /// <summary>Records of the service's instances, from any answer on the network.</summary>
        void Answered(Message message)
        {
            var records = message.Answers.Concat(message.AdditionalRecords).ToList();
            var own = profile?.FullyQualifiedName;
            var reports = new List<(Peer Peer, bool Added)>();
            lock (peers)
            {
                foreach (var ptr in records.OfType<PTRRecord>().Where(r => r.Name == serviceName.ToString() + ".local" && r.TTL > TimeSpan.Zero))
                {
                    if (ptr.DomainName != own && !peers.ContainsKey(ptr.DomainName))
                    {
                        peers[ptr.DomainName] = new Peer { Name = ptr.DomainName };
                        reports.Add((peers[ptr.DomainName], true));
                    }
                }
                foreach (var peer in peers.Values)
                {
                    var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == peer.Name);
                    if (srv != null)
                    {
                        peer.Target = srv.Target;
                        peer.Port = srv.Port;
                    }
                    var txt = records.OfType<TXTRecord>().FirstOrDefault(r => r.Name == peer.Name);
                    if (txt != null)
                    {
                        peer.Text = string.Join(" ", txt.Strings);
                    }
                    var a = records.OfType<ARecord>().FirstOrDefault(r => r.Name == peer.Target);
                    if (a != null)
                    {
                        peer.Host = a.Address.ToString();
                    }
                    var resolved = (peer.Host, peer.Port, peer.Text);
                    if (peer.Host != null && peer.Port != 0 && peer.Text != null && !resolved.Equals(peer.Reported))
                    {
                        peer.Reported = resolved;
                        reports.Add((peer, false));
                    }
                }
            }
            foreach (var (peer, added) in reports)
            {
                if (added)
                {
                    listener.PeerInfoAdded(peer.Info());
                }
                else
                {
                    listener.PeerInfoChanged(peer.Info());
                }
            }
            var unresolved = reports.Where(r => r.Added).Select(r => r.Peer.Name).ToList();
            foreach (var name in unresolved)
            {
                mdns?.SendQuery(name, type: DnsType.SRV);
            }
        }

        void Removed(DomainName name)
        {
            Peer peer;
            lock (peers)
            {
                if (!peers.Remove(name, out peer))
                {
                    return;
                }
            }
            listener.PeerInfoRemoved(peer.Info());
        }

        sealed class Peer
        {
            public DomainName Name;
            public DomainName Target;
            public string Host;
            public int Port;
            public string Text;
            public (string, int, string)? Reported;

            public PeerInfo Info() => new PeerInfo(Name.Labels[0], Host, Port, Text);
        }

        /// <summary>The class as the Android stand-in's JNI calls reach it; calls for other classes go on to the next.</summary>
        sealed class JavaClass : JavaPeerHost
        {
            readonly JavaPeerHost next;

            public JavaClass(JavaPeerHost next)
            {
                this.next = next;
            }

            public override void CreateInstance(JniPeerMembers members, string constructorSignature, IJavaPeerable self, object[] arguments)
            {
                if (members?.JniPeerTypeName == ClassName)
                    instances.Add(self, new Helper());
                else
                    next.CreateInstance(members, constructorSignature, self, arguments);
            }

            public override object InvokeInstance(JniPeerMembers members, string encodedMember, IJavaPeerable self, object[] arguments)
            {
                if (members?.JniPeerTypeName != ClassName || !instances.TryGetValue(self, out var helper))
                    return next.InvokeInstance(members, encodedMember, self, arguments);
                switch (encodedMember.Substring(0, encodedMember.IndexOf('.')))
                {
                    case "start":
                        return helper.Start((string)arguments[0], (string)arguments[1], (int)arguments[2], (string)arguments[3], (IHelperListener)arguments[4], (bool)arguments[5], (string)arguments[6], (string)arguments[7]);
                    case "stop":
                        return helper.Stop();
                    default:
                        return next.InvokeInstance(members, encodedMember, self, arguments);
                }
            }
        }
    }
}
