using System;

namespace Client.Core.ViewModels
{
    /// <summary>
    /// A device found for offline transfer. Two peers are the same when their user id, host and
    /// port are, so a peer reported gone can be removed by a new instance.
    /// </summary>
    public class Peer : ITransferTargetViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        public string GroupByLetter => (!String.IsNullOrWhiteSpace(LastName) ? LastName : Name).Substring(0, 1).ToUpper();

        public override bool Equals(object obj)
        {
            return obj is Peer other && other.Id == Id && other.Host == Host && other.Port == Port;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id, Host, Port);
        }
    }
}
