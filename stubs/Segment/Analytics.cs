// Stand-in for the Segment analytics client (package "Analytics", namespaces Segment and
// Segment.Model; no registry serves it): a plain client that accepts identify and track calls
// and sends nothing anywhere. Only the members UserTrackingManager calls.
using System;
using System.Collections.Generic;
using Segment.Model;

namespace Segment.Model
{
    public class Traits : Dictionary<string, object>
    {
    }

    public class Properties : Dictionary<string, object>
    {
    }
}

namespace Segment
{
    public class Config
    {
        public bool Async { get; private set; } = true;

        public Config SetAsync(bool async)
        {
            Async = async;
            return this;
        }
    }

    public class Client : IDisposable
    {
        public Client(string writeKey, Config config)
        {
            WriteKey = writeKey;
            Config = config;
        }

        public string WriteKey { get; }

        public Config Config { get; }

        public void Identify(string userId, Traits traits)
        {
        }

        public void Track(string userId, string eventName, Properties properties)
        {
        }

        public void Dispose()
        {
        }
    }

    public static class Analytics
    {
        public static Client Client { get; private set; }

        public static void Initialize(string writeKey, Config config)
        {
            Client = new Client(writeKey, config);
        }
    }
}
