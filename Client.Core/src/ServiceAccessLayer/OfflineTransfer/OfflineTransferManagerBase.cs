namespace Client.Core.ServiceAccessLayer.OfflineTransfer
{
    using DataAccessLayer;
    using DataLayer;
    using DrabeRia.Common.Contracts.Shared.Types;
    using Helpers;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using Sockets.Plugin;
    using Sockets.Plugin.Abstractions;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using ViewModels;
    using ViewModels.ControlFieldValues;

    /// <summary>
    /// The form transfer manager base class provides file transfer capabilities between peers.  The transfer is sessionless
    /// and will connect to the peer device for the transfer step, although some form of services discovery are required before
    /// the first transfer.
    /// 
    /// The form transfer tasks are TX (transmit) and RX (receive) .  All operations to send form will require transmitting
    /// the necessary content and attachments to the receiving peer.  The destination will ask a user to confirm the sending of the
    /// form, and the caller will also be notified if the transfer was accepted.  After the attachments and form are transfered,
    /// The transmit will notify the caller of the success.  If there is a network issue, the transfer will time out and if there
    /// is a user confirmation notification : it will also end.  
    /// 
    /// During a transmit, there are progress callbacks and you are able to cancel a transfer.  Cancel is possible before the 
    /// transfer has started.  A cancel request will only stop the socket connection and will not cancel the user confirmationw
    /// from still appearing if it was shown.
    /// 
    /// For a device to be available for receiving transfers , the app needs to call EnableOfflineTransfer to let the service
    /// begin advertising on the network and publishing peer information.
    /// 
    /// Implementation of the Bonjour service is implemented in the iOS and Android platform specific implementations.
    /// 
    /// The OfflineTransferManager requires an employee identifier.  If 
    /// </summary>
    public abstract class OfflineTransferManagerBase : IDisposable
    {
        private const bool DEBUG = false;

        /// <summary>
        /// In progress socket listner socket
        /// </summary>
        private TcpSocketListener _serverSocket;

        /// <summary>
        /// The cancelation token used to abort an incoming form transfer
        /// </summary>
        private CancellationTokenSource _confirmCancelationTokenSource;

        /// <summary>
        /// Ids of forms whose transfer was accepted and that have not been received yet
        /// </summary>
        private readonly HashSet<Guid> _confirmedForms = new HashSet<Guid>();

        /// <summary>
        /// The port used for server / discovery ... this will change per platform so it can be overridden base on service option chosen
        /// </summary>
        public const int ServerPort = 43769;

        /// <summary>
        /// How long to wait for a peer to respond to a transfer confirmation ...
        /// </summary>
        public const int GetConfirmationTimeout = 30000;

        /// <summary>
        /// The default to wait to connect to a peer to get their employee id must be small
        /// to prevent user from waiting for connections to dead peers
        /// </summary>
        public const int WhoAreYouTimeout = 5000;

        /// <summary>
        /// The default timeout to connect to a peer
        /// </summary>
        public const int SendTimeout = 10000;

        /// <summary>
        /// The default buffer size to use for message and stream based transmisions
        /// </summary>
        public const int DefaultBufferSize = 65536; // 64 KiB

        /// <summary>
        /// The default read & write timeout for steams in milliseconds.  They still need to be enforced on a stream to stream basis
        /// </summary>
        public const int DefaultTimeoutMS = 30000;

        /// <summary>
        /// The offline transfer service uses a service type and host name combination to discover other devices
        /// that are running the draberia local mailbox / peer to peer service.  This is the
        /// Bonjour / DNS-SD service name that draberia is using on the local network.
        /// This identifier may not be right, documentation seems vague on this namespace design.  
        /// http://www.dns-sd.org/servicetypes.html  : the identifier is how other devices will find the service.  There are ways to
        /// check if the service is unique on the network. The prefix is for the underlying protocol : tcp or udp
        /// </summary>
        public const string ServiceType = "_draberia._tcp";

        /// <summary>
        /// Constructor for the base class.  The PeerComparer will the sort logic for the peers list.  For easier transitions in migrating an existing implementation
        /// we have allowed for the transferManager to generate a confirmation ?  the UI elements tied to file requests could be factored out of this.
        /// </summary>
        /// <param name="UserId">Windows: using this to Test cross company test</param>
        protected OfflineTransferManagerBase(Func<string, string, CancellationToken, Task<bool>> confirmCallback, Action<string> receivedCallback, Guid? UserId = null)
        {
            // PeerComparer sets the order in which discovered peers appear.
            this.Peers = new ObservableRangeCollection<ITransferTargetViewModel>(new PeerComparer());
            this.ConfirmCallback = confirmCallback;
            this.ReceivedCallback = receivedCallback;
            this.CurrentUserId = UserId;
        }

        /// <summary>
        ///  use to store a differnt user id then the current one (TESTING IN WINDOWS)
        /// </summary>
        protected Guid? CurrentUserId { get; set; }

        /// <summary>
        /// When a form transfer has been received the receiver will receive a notice to accept the form transfer
        /// this will return the form name, and the owner of the form name. The CancelationToken may be checked to see if the 
        /// form transfer request is still pending.  It is possible that the sender could have canceled or, network connectivity may be 
        /// restored and the sender may have disconnected.  Send in an token that will allow the app for form transfer cancelation.
        /// The callback returns the result of the confirmation ... allows the result to be be passed through the network and back to the sender.
        /// </summary>
        protected Func<string, string, CancellationToken, Task<bool>> ConfirmCallback { get; set; }

        /// <summary>
        /// When a form transfer has been successfully received by the receiver platform, this call is made with a message.
        /// </summary>
        protected Action<String> ReceivedCallback { get; set; }

        /// <summary>
        /// This property returns the service name used for service discovery
        /// In the implementations, it will be used by the backend network implementations to show the peer name for the service / discovery
        /// In Android and IOS maybe a seperate name for host ... or even easier name is host for both host type and domain name .. and peer name will be the first part of the domain
        /// The first part of a domain is a string based label.  
        /// </summary>
        public string ServiceName
        {
            get
            {
                // The advertised name is a fixed prefix plus this device's name, so peers can be
                // told apart on the network.
                return "DrabeRiaSharing " + Services.Get<DeviceManager>().GetName();
            }
        }

        /// <summary>
        /// List of peers that have been discovered.  Peers is an observable collection so that Peers in the UI
        /// can be updated as new peers are discovered, or fade away as peers become unavailable or difficult to ping.
        /// The backend service will manage peer updates via tcp/ip and callbacks into the plugin.
        /// </summary>
        public ObservableRangeCollection<ITransferTargetViewModel> Peers { get; set; }

        /// <summary>
        /// When the local mailbox is first accessed or the UI may offer a way to make local device accessible as an offline transfer target
        /// while this is true an incoming file transfer request may occurr, and alert to the user.  In implementations using Bonjour this 
        /// will need to broadcast the STP Service Type and Employee id (when staging checks employee id to makesure its not the primary device)
        /// 
        /// However you implement this, a listener is required to accept incoming requests.
        /// 
        /// If somehow the user was able to call this while its already started this call will not be repeated.
        /// </summary>
        public virtual async Task<OfflineTransferManagerStates> EnableOfflineTransfer()
        {
            return await this.EnableOfflineTransfer(OfflineTransferManagerBase.ServerPort, Services.Get<CredentialStore>().CurrentUser.Id);
        }

        /// <summary>
        /// When the local mailbox is first accessed or the UI may offer a way to make local device accessible as an offline transfer target
        /// while this is true an incoming file transfer request may occurr, and alert to the user.  In implementations using Bonjour this 
        /// will need to broadcast the STP Service Type and Employee id (when staging checks employee id to makesure its not the primary device)
        /// 
        /// However you implement this, a listener is required to accept incoming requests.
        /// 
        /// If somehow the user was able to call this while its already started this call will not be repeated.
        /// </summary>
        public virtual async Task<OfflineTransferManagerStates> EnableOfflineTransfer(int serverPort, Guid currentUserId)
        {
            try
            {
                // Repeat calls while the listener exists return EnableSuccess without restarting
                // anything.
                if (this.IsStarted)
                {
                    return OfflineTransferManagerStates.EnableSuccess;
                }

                this.Peers.Clear();

                return await Task.Run(async () =>
                {
                    var retval = OfflineTransferManagerStates.EnableSuccess;

                    try
                    {
                        this._serverSocket = new TcpSocketListener();

                        // The listener's actual LocalPort is what discovery advertises below.
                        await this._serverSocket.StartListeningAsync(serverPort);
                        this._serverSocket.ConnectionReceived += this.ConnectionReceived;

                        retval = await this.StartDiscovery(new Messages.DiscoveryInfo { Id = currentUserId }, this._serverSocket.LocalPort);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                        retval = OfflineTransferManagerStates.EnableFail;
                    }

                    // Any failure tears down the partial setup so IsStarted turns false again and
                    // a later call can start from scratch.
                    if (retval == OfflineTransferManagerStates.EnableFail)
                    {
                        await this.DisableOfflineTransfer();
                    }

                    return retval;
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return OfflineTransferManagerStates.EnableFail;
            }
        }

        /// <summary>
        /// Turns off the listener on the device and submits a notification to the network that the device is not accepting
        /// requests.
        /// </summary>
        public virtual async void DisableOfflineTransferSync()
        {
            try
            {
                // Callers cannot await this method. Exceptions are caught here because one
                // escaping an async void method is raised on the synchronization context.
                await this.DisableOfflineTransfer();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Turns off the listener on the device and submits a notification to the network that the device is not accepting
        /// requests.
        /// </summary>
        public virtual async Task<OfflineTransferManagerStates> DisableOfflineTransfer()
        {
            return await Task.Run(async () =>
            {
                var retval = OfflineTransferManagerStates.DisableSuccess;

                try
                {
                    // Discovery is stopped before the listener closes. The returned state is
                    // StopDiscovery's result unless an exception occurs.
                    retval = await this.StopDiscovery();

                    if (this._serverSocket != null)
                    {
                        // Stopping the listener is bounded by 5 s (WhoAreYouTimeout). The socket
                        // is unsubscribed, disposed and cleared either way, which makes IsStarted
                        // false.
                        await Task.WhenAny(this._serverSocket.StopListeningAsync(), Task.Delay(OfflineTransferManagerBase.WhoAreYouTimeout));
                        this._serverSocket.ConnectionReceived -= this.ConnectionReceived;
                        this._serverSocket.Dispose();
                        this._serverSocket = null;
                    }

                    // Peers is bound to the UI, so it is cleared on the UI thread.
                    Threads.InvokeToUIThread(() =>
                    {
                        this.Peers.Clear();
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    retval = OfflineTransferManagerStates.DisableFail;
                }

                return retval;
            });
        }

        protected abstract Task<OfflineTransferManagerStates> StartDiscovery(Messages.DiscoveryInfo info, int port);

        protected abstract Task<OfflineTransferManagerStates> StopDiscovery();

        /// <summary>
        /// Simple read only property to determine if the service is active.
        /// </summary>
        public virtual bool IsStarted
        {
            get
            {
                // Started means the listener exists. Enable sets it and Disable clears it.
                return this._serverSocket != null;
            }
        }

        /// <summary>
        /// Send one form and all associated files to target peer.  The call back should be used to notify the progess of the transfer.
        /// </summary>
        public async Task<OfflineTransferManagerStates> SendFormToPeer(Guid senderId, Peer peer, FormViewModel form, IProgress<OfflineTransferState> progress, CancellationToken cancelToken)
        {
            Logger.Log(LogLevel.Debug, "OTMB begin SendFormToPeer");
            // Empty progress object to avoid repeated checks for null
            if (progress == null)
            {
                progress = new EmptyProgress<OfflineTransferState>();
            }

            // Returned unchanged if an exception escapes the steps below, so an unexpected error
            // reports ConnectFail.
            OfflineTransferManagerStates retval = OfflineTransferManagerStates.ConnectFail;

            return await Task.Run(async () =>
            {
                try
                {
                    // The token is bridged into a task so it can take part in Task.WhenAny
                    // alongside the real work and the timeout. Whichever finishes first decides
                    // the outcome.
                    TaskCompletionSource<bool> cancelTCS = new TaskCompletionSource<bool>();
                    // If the token is already canceled, Register runs the callback at once, so the
                    // cancel task is complete before any race starts.
                    cancelToken.Register(() =>
                    {
                        cancelTCS.TrySetResult(true);
                    });

                    var cancelTask = cancelTCS.Task;

                    // Connect to device and wait for confimation from user
                    progress.Report(new OfflineTransferState(OfflineTransferManagerStates.ConnectBegin));
                    Logger.Log(LogLevel.Debug, "OTMB before getconfirm");
                    progress.Report(new OfflineTransferState(OfflineTransferManagerStates.ConfirmWait));

                    var files = this.GetFilesForForm(form);
                    if (files == null)
                    {
                        Logger.Log(LogLevel.Warning, "Couldn't get any fileids for form");
                        return OfflineTransferManagerStates.ConfirmFailed;
                    }

                    var getConfirmTask = this.GetConfirmationForFormTransfer(senderId, form, files, peer, cancelToken);

                    // Three-way race: confirmation, 30 s timeout, or cancellation. When the
                    // confirmation task does not win, IsCancellationRequested is checked again
                    // below to tell Canceled apart from ConfirmTimeout.
                    if (!cancelToken.IsCancellationRequested && await Task.WhenAny(getConfirmTask, Task.Delay(OfflineTransferManagerBase.GetConfirmationTimeout), cancelTask) == getConfirmTask)
                    {
                        Logger.Log(LogLevel.Debug, "OTMB after getconfirm success " + getConfirmTask.Result);
                        switch (getConfirmTask.Result.ReasonCode)
                        {
                            case OfflineTransferManagerStates.ConfirmOK:
                                {
                                    progress.Report(new OfflineTransferState(getConfirmTask.Result.ReasonCode));
                                    Logger.Log(LogLevel.Debug, "OTMB before ChangeFormOwner");
                                    // Ownership is changed on a copy sent to the peer before any
                                    // bytes go out. The form written to the peer carries the new
                                    // owner id.
                                    var formDC = this.ChangeFormOwner(form, peer.Id);

                                    // Start transfer of files and form
                                    progress.Report(new OfflineTransferState(OfflineTransferManagerStates.TransferBegin));
                                    var sendTask = this.SendForm(formDC, files, getConfirmTask.Result.NeededFileIds, peer, cancelToken);
                                    Logger.Log(LogLevel.Debug, "OTMB before sendform");
                                    // SendTimeout (10 s) bounds the whole SendForm call, covering
                                    // every needed file plus the form, not each connection. A
                                    // large attachment set can therefore end in TransferTimeout
                                    // even while bytes are still moving.
                                    if (!cancelToken.IsCancellationRequested && await Task.WhenAny(sendTask, Task.Delay(OfflineTransferManagerBase.SendTimeout), cancelTask) == sendTask)
                                    {
                                        Logger.Log(LogLevel.Debug, "OTMB after sendform success " + sendTask.Result);
                                        if (sendTask.Result)
                                        {
                                            // ready to hard delete at this point..
                                            Logger.Log(LogLevel.Debug, "OTMB before hard delete");
                                            // The local copy is hard-deleted only after the
                                            // receiver reports Success for the form. On any
                                            // failure, timeout or cancel, the form stays on this
                                            // device.
                                            Services.Get<Database>().RemoveOfflineTransferredForm(form.Id.ToString());

                                            progress.Report(new OfflineTransferState(OfflineTransferManagerStates.TransferSuccess));
                                            retval = OfflineTransferManagerStates.TransferSuccess;
                                        }
                                        else
                                        {
                                            progress.Report(new OfflineTransferState(OfflineTransferManagerStates.TransferFailed));
                                            retval = OfflineTransferManagerStates.TransferFailed;
                                        }
                                    }
                                    else
                                    {
                                        if (cancelToken.IsCancellationRequested)
                                        {
                                            Logger.Log(LogLevel.Debug, "OTMB after sendform cancel");
                                            progress.Report(new OfflineTransferState(OfflineTransferManagerStates.Canceled));
                                            retval = OfflineTransferManagerStates.Canceled;
                                        }
                                        else
                                        {
                                            Logger.Log(LogLevel.Debug, "OTMB after sendform timeout");
                                            progress.Report(new OfflineTransferState(OfflineTransferManagerStates.TransferTimeout));
                                            retval = OfflineTransferManagerStates.TransferTimeout;
                                        }
                                    }
                                }
                                break;

                            case OfflineTransferManagerStates.ConfirmRefused:
                            case OfflineTransferManagerStates.ConfirmTemplateDoesntExist:
                                // Form refused either by user or server doesn't have template for form
                                progress.Report(new OfflineTransferState(getConfirmTask.Result.ReasonCode));
                                retval = getConfirmTask.Result.ReasonCode;
                                break;

                            default:
                                // Unhandled case lump it in as confirm failed
                                progress.Report(new OfflineTransferState(OfflineTransferManagerStates.ConfirmFailed));
                                retval = OfflineTransferManagerStates.ConfirmFailed;
                                break;
                        }
                    }
                    else
                    {
                        // Confirmation timedout
                        if (cancelToken.IsCancellationRequested)
                        {
                            Logger.Log(LogLevel.Debug, "OTMB after cancel");
                            progress.Report(new OfflineTransferState(OfflineTransferManagerStates.Canceled));
                            retval = OfflineTransferManagerStates.Canceled;
                        }
                        else
                        {
                            Logger.Log(LogLevel.Debug, "OTMB after getconfirm timeout");
                            progress.Report(new OfflineTransferState(OfflineTransferManagerStates.ConfirmTimeout));
                            retval = OfflineTransferManagerStates.ConfirmTimeout;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("SendFormToPeer", e);
                }

                return retval;
            });
        }

        /// <summary>
        ///  try to add a new peer by ip address, use this to call the peer and if it 
        /// </summary>
        public async Task<Peer> AddPeerByIP(string address, IProgress<OfflineTransferState> progress, CancellationToken cancelToken)
        {
            // Empty progress object to avoid repeated checks for null
            if (progress == null)
            {
                progress = new EmptyProgress<OfflineTransferState>();
            }

            Guid peerId = Guid.Empty;
            peerId = await this.GetEmployeeIdForPeerIP(address, progress, cancelToken);

            if (peerId.Equals(Guid.Empty)) 
            {
                progress.Report(new OfflineTransferState(OfflineTransferManagerStates.WhoAreYouEmployeeNotFound));
                return null;
            }

            return await Task.Run(() =>
            {
                // Setting employee id of this device's peer prevention logic
                if (String.Equals(peerId.ToString(), Services.Get<CredentialStore>().CurrentUser.Id.ToString()))
                {
                    progress.Report(new OfflineTransferState(OfflineTransferManagerStates.WhoAreYouEmployeeNotFound));
                    return null;
                }

                // Look up employee on shared db
                Peer retval = null;
                // Only employees known to the local database become peers. An unknown id is
                // reported as WhoAreYouEmployeeNotFound and returns null.
                var e = Services.Get<Database>().GetEmployeeById(peerId.ToString());
                if (e == null)
                {
                    progress.Report(new OfflineTransferState(OfflineTransferManagerStates.WhoAreYouEmployeeNotFound));
                }
                else
                {
                    progress.Report(new OfflineTransferState(OfflineTransferManagerStates.WhoAreYouEmployeeFound));
                    // The peer is stored with ServerPort whatever port answered, since only the
                    // address is passed here.
                    retval = new Peer { Host = address, Port = OfflineTransferManagerBase.ServerPort, Id = peerId.ToString() };
                    retval.Name = e.FirstName + " " + e.LastName;
                    retval.FirstName = e.FirstName;
                    retval.LastName = e.LastName;

                    // Update observable collection ton UI Thread for UI access
                    Threads.InvokeToUIThread(() =>
                    {
                        this.Peers.Add(retval);
                    });
                }

                // Add Peer to list
                return retval;
            });
        }

        /// <summary>
        ///  Simple wrapper around sending a WhoAreYour to see if we can file out who they are without actually adding them
        /// </summary>
        public async Task<Guid> GetEmployeeIdForPeerIP(string address, IProgress<OfflineTransferState> progress, CancellationToken cancelToken)
        {
            return await this.GetEmployeeIdForPeerIP(address, OfflineTransferManagerBase.ServerPort, progress, cancelToken);
        }

        /// <summary>
        ///  Simple wrapper around sending a WhoAreYour to see if we can file out who they are without actually adding them
        /// </summary>
        public async Task<Guid> GetEmployeeIdForPeerIP(string address, int port, IProgress<OfflineTransferState> progress, CancellationToken cancelToken)
        {
            // Empty progress object to avoid repeated checks for null
            if (progress == null)
            {
                progress = new EmptyProgress<OfflineTransferState>();
            }

            return await Task.Run(async () =>
            {
                Guid retval = Guid.Empty;

                TaskCompletionSource<bool> cancelTCS = new TaskCompletionSource<bool>();
                cancelToken.Register(() =>
                {
                    cancelTCS.TrySetResult(true);
                });

                var cancelTask = cancelTCS.Task;

                try
                {
                    var peer = new Peer { Host = address, Port = port };

                    progress.Report(new OfflineTransferState(OfflineTransferManagerStates.WhoAreYouBegin));
                    var whoTask = this.SendWhoAreYou(peer, cancelToken);
                    Logger.Log(LogLevel.Debug, "OTMB before SendWhoAreYou");

                    // A reply of Guid.Empty counts as failure, the same as no reply, so callers
                    // can treat Guid.Empty as "not found".
                    if (!cancelToken.IsCancellationRequested && await Task.WhenAny(whoTask, Task.Delay(OfflineTransferManagerBase.WhoAreYouTimeout), cancelTask) == whoTask && !whoTask.Result.Equals(Guid.Empty))
                    {
                        retval = whoTask.Result;
                        progress.Report(new OfflineTransferState(OfflineTransferManagerStates.WhoAreYouSuccess));
                    }
                    else
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            progress.Report(new OfflineTransferState(OfflineTransferManagerStates.Canceled));
                        }
                        else
                        {
                            progress.Report(new OfflineTransferState(OfflineTransferManagerStates.WhoAreYouFailure));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }

                return retval;
            });
        }

        /// <summary>
        /// The forms created while offline will not belong to the remote user.  The form needs to be transferred to a new owner
        /// however the original creator should be passed for tracking related form information.  This is also in the 
        /// 
        /// Have to design the transferring of forms in the future to make sure transfers and central services support original owner.. fine for now
        /// </summary>
        private DataAccessLayer.Form ChangeFormOwner(FormViewModel form, string newOwnerId)
        {
            var transferHelper = new BusinessLayer.Helpers.FormTransferHelper();

            // Eventually may consider pusing this higher in the call hierarcy for better performance
            form.LoadValues();
            // Values are loaded first so the transfer helper works on the full field set.
            form = transferHelper.TransferForm(form, Guid.Parse(newOwnerId), BusinessLayer.Helpers.FormTransferHelper.TransferType.Employee);

            // The record is sent as a new Add with a fresh revision, no completion or deletion
            // marker, and the current UTC update time.
            return new DataAccessLayer.Form(form, false)
            {
                // ChangeOwner makes a new Id but the constructor from FormViewModel doesn't take can't get the transferred one so hard coding this in
                RevisionId = System.Guid.NewGuid().ToString(),
                CompletedDate = null,
                LastUpdatedDate = Dates.Format(DateTimeOffset.UtcNow),
                Deleted = null,
                Operation = Operations.Add,
            };
        }

        /// <summary>
        ///  The file bytes will be written to the stream along with a new line to ensure the client can parse the response correctly
        /// </summary>
        private async Task WriteString(Stream writeStream, string msg)
        {
            // Flushing first pushes any earlier buffered bytes on the stream out ahead of this
            // message.
            await writeStream.FlushAsync();

            // leaveOpen is true so the socket stream stays usable. The trailing newline ends the
            // message, and ReadString reads exactly one line. Formatting.None escapes newlines
            // inside strings, so a serialized message always fits on one line.
            StreamWriter sw = new StreamWriter(writeStream, Encoding.UTF8, OfflineTransferManagerBase.DefaultBufferSize, true);
            await sw.WriteAsync(msg);
            sw.WriteLine();
            sw.Flush();
        }

        /// <summary>
        /// Simple as it gets ... reads string from stream ending in new line and deserializes (JSON) into a message.  Deserializetion to and from file bytes are performed at a different
        /// level.  File bytes and JSON strings will be base 64 encoded so they cannot break each other
        /// </summary>
        private async Task<string> ReadString(Stream readStream)
        {
            // Each call creates a new reader with a 64 KiB buffer, which may read bytes past the
            // newline; they are lost when the reader is dropped. The protocol works because each
            // connection carries one request line and one response line. Returns null if the peer
            // closes before a newline.
            StreamReader sr = new StreamReader(readStream, Encoding.UTF8, true, OfflineTransferManagerBase.DefaultBufferSize, true);
            return await sr.ReadLineAsync();
        }

        /// <summary>
        ///  Simple wrapper around serializing and encoding a message till we find something that will perform better than JSON
        /// </summary>
        protected string GetMessageString<T>(T message)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // TypeNameHandling.All embeds $type so GetMessage returns the concrete message class
            // that ConnectionReceived dispatches on.
            settings.TypeNameHandling = TypeNameHandling.All;
            settings.Formatting = Formatting.None;
            settings.StringEscapeHandling = StringEscapeHandling.Default;
            var retval = JsonConvert.SerializeObject(message, settings);

            return retval;
        }

        /// <summary>
        ///  Simple wrapper around deserailizing and decoding a message till we find something that will perform better than JSON
        /// </summary>
        protected object GetMessage(string json)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.TypeNameHandling = TypeNameHandling.All;
            settings.Formatting = Formatting.None;
            settings.StringEscapeHandling = StringEscapeHandling.Default;
            // Incoming messages carry $type names from the peer. The binder limits which types may
            // be created; outgoing messages only name local types, so GetMessageString has no
            // binder.
            settings.SerializationBinder = new MessageSerializationBinder();
            return JsonConvert.DeserializeObject(json, settings);
        }

        /// <summary>
        /// Restricts the types named in incoming messages to this assembly's own types, primitives and generic collections of them
        /// </summary>
        private sealed class MessageSerializationBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The base binder resolves the name first, and the check runs on the resolved
                // Type. A disallowed type makes deserialization throw, which the request handler
                // logs.
                var type = base.BindToType(assemblyName, typeName);
                if (!IsAllowedType(type))
                {
                    throw new JsonSerializationException("Type is not allowed in an offline transfer message: " + typeName);
                }

                return type;
            }

            /// <summary>
            /// Allowed types are: arrays of allowed elements; Nullable&lt;&gt; or
            /// System.Collections.Generic generics whose type arguments are all allowed;
            /// primitives, enums, string, Guid; and types from this assembly. For example,
            /// List&lt;string&gt; and Dictionary&lt;string, Guid&gt; pass, but a generic from
            /// another namespace fails even with allowed arguments.
            /// </summary>
            private static bool IsAllowedType(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }

                if (type.IsGenericType)
                {
                    var definition = type.GetGenericTypeDefinition();
                    return (definition == typeof(Nullable<>) || definition.Namespace == "System.Collections.Generic") && type.GetGenericArguments().All(IsAllowedType);
                }

                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid) || type.Assembly == typeof(OfflineTransferManagerBase).Assembly;
            }
        }

        /// <summary>
        ///  makes an attempt to return a client connected to a peer
        /// </summary>
        protected async Task<Sockets.Plugin.TcpSocketClient> GetClientForPeer(Peer peer, CancellationToken cancelToken, int timeout = OfflineTransferManagerBase.DefaultTimeoutMS)
        {
            Sockets.Plugin.TcpSocketClient client = new Sockets.Plugin.TcpSocketClient();

            var connectTask = client.ConnectAsync(peer.Host, peer.Port);

            // Connect races the timeout. If the timeout wins, null is returned and every caller
            // treats null as a failed step. The read and write timeouts apply only once connected.
            if (await Task.WhenAny(connectTask, Task.Delay(timeout)) == connectTask)
            {
                client.ReadStream.ReadTimeout = timeout;
                client.WriteStream.WriteTimeout = timeout;

                // On cancellation, a second short-lived connection (500 ms connect, 500 ms write)
                // tells the peer to cancel its pending confirmation. The original client is then
                // disposed, so a read blocked on it fails instead of waiting out its 30 s timeout.
                cancelToken.Register(async () =>
                {
                    try
                    {
                        using (Sockets.Plugin.TcpSocketClient client2 = new TcpSocketClient())
                        {
                            var connect2Task = client2.ConnectAsync(peer.Host, peer.Port);
                            if (await Task.WhenAny(connect2Task, Task.Delay(TimeSpan.FromMilliseconds(500))) == connect2Task)
                            {
                                client2.WriteStream.WriteTimeout = 500;
                                await this.CancelTransfer(client2);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }

                    try
                    {
                        // original socket might have timeout waiting so we can close it this assumes we cancelled
                        client.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                });

                return client;
            }
            else
            {
                client.Dispose();
                return null;
            }
        }

        protected async Task CancelTransfer(Sockets.Plugin.TcpSocketClient client)
        {
            await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.CancelTransferRequest { }));
        }

        /// <summary>
        /// Send a message to peer to recieve information about a form that needs to be transfered
        /// </summary>
        private async Task<Messages.SendFormConfirmResponse> GetConfirmationForFormTransfer(Guid senderId, FormViewModel form, Tuple<List<DataAccessLayer.File>, List<DataAccessLayer.File>> fileIds, Peer peer, CancellationToken cancelToken)
        {
            Messages.SendFormConfirmResponse retval = null;
            using (var client = await this.GetClientForPeer(peer, cancelToken))
            {
                if (client != null)
                {
                    // Combine both file lists
                    var fileIdList = new List<DataAccessLayer.File>();
                    fileIdList.AddRange(fileIds.Item1);
                    fileIdList.AddRange(fileIds.Item2);

                    // Write confirm request
                    var confirmReq = new Messages.SendFormConfirmRequest
                    {
                        SenderId = senderId,
                        FormId = form.Id,
                        FormName = form.Name,
                        TemplateId = form.TemplateId,
                        IncomingFiles = fileIdList
                    };

                    await this.WriteString(client.WriteStream, this.GetMessageString(confirmReq));

                    // Read response
                    string respStr = await this.ReadString(client.ReadStream);

                    // A missing or unparseable response yields null here and is turned into
                    // ConfirmFailed below.
                    retval = this.GetMessage(respStr) as Messages.SendFormConfirmResponse;
                }

                // Also covers the case where no connection could be made, so callers always get a
                // non-null response.
                if (retval == null)
                {
                    retval = new Messages.SendFormConfirmResponse();
                    retval.ReasonCode = OfflineTransferManagerStates.ConfirmFailed;
                }

                return retval;
            }
        }

        /// <summary>
        /// returns the files that are needed for an offline form.  the first entry of the tuple is template files.
        /// the second entry of the tuple is attachment files straight from the form.
        /// </summary>
        public Tuple<List<DataAccessLayer.File>, List<DataAccessLayer.File>> GetFilesForForm(FormViewModel form)
        {
            Tuple<List<DataAccessLayer.File>, List<DataAccessLayer.File>> retval = null;
            var attachmentFileIds = new List<DataAccessLayer.File>();
            foreach (var fieldValue in form.ValuesMap.Values)
            {
                // Blank field values never contribute files.
                if (!string.IsNullOrWhiteSpace(fieldValue.Value))
                {
                    if (fieldValue.Field.Type == FieldType.Image)
                    {
                        var file = Services.Get<Database>().GetFileByAttachmentId(fieldValue.Value);
                        if (file != null)
                        {
                            attachmentFileIds.Add(file);
                        }
                    }
                    else if (fieldValue.Field.Type == FieldType.Sketch)
                    {
                        // A sketch can reference two attachments, a base image and a drawing
                        // layer. Each is optional and added only if found locally.
                        var sketchValue = JsonConvert.DeserializeObject<SketchValue>(fieldValue.Value);

                        if (sketchValue.AttachmentId != null)
                        {
                            var file = Services.Get<Database>().GetFileByAttachmentId(sketchValue.AttachmentId);
                            if (file != null)
                            {
                                attachmentFileIds.Add(file);
                            }
                        }

                        if (sketchValue.DrawAttachmentId != null)
                        {
                            var file = Services.Get<Database>().GetFileByAttachmentId(sketchValue.DrawAttachmentId);
                            if (file != null)
                            {
                                attachmentFileIds.Add(file);
                            }
                        }
                    }
                    else if (fieldValue.Field.Type == FieldType.GPS)
                    {
                        // GPS fields add a map image only when the field requires one.
                        bool required = fieldValue.Field.RequireMapImage == true;
                        if (required == true)
                        {
                            var file = Services.Get<Database>().GetFileByAttachmentId(fieldValue.GetGPSValue().AttachmentId);
                            if (file != null)
                            {
                                attachmentFileIds.Add(file);
                            }
                        }
                    }
                }

                // Item1 holds the template's files and Item2 the form's attachments. Both lists
                // are sent in that order.
                retval = new Tuple<List<DataAccessLayer.File>, List<DataAccessLayer.File>>(Services.Get<BusinessLayer.TemplateManager>().GetFilesForTemplate(form.Template).Values.ToList(), attachmentFileIds);
            }

            return retval;
        }

        /// <summary>
        /// Ping a connected peer.  This will fail if no listeners or tcp/ip address is wrong and connection timeout can be forced.
        /// </summary>
        protected async Task<bool> PingPeer(Peer peer, TcpSocketClient client)
        {
            await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.PingRequest()));
            string respStr = await this.ReadString(client.ReadStream);

            // True only when the reply deserializes to a PingResponse.
            return this.GetMessage(respStr) as Messages.PingResponse != null;
        }

        /// <summary>
        /// Transfer form to peer with correct association for read based on confirmation previously recieved
        /// </summary>
        private async Task<bool> SendForm(DataAccessLayer.Form formDC, Tuple<List<DataAccessLayer.File>, List<DataAccessLayer.File>> files, List<string> neededIds, Peer peer, CancellationToken cancelToken)
        {
            // keep track of which files to send to the peer
            Dictionary<string, bool> neededIdMap = new Dictionary<string, bool>();
            foreach (var id in neededIds)
            {
                neededIdMap[id] = true;
            }

            List<DataAccessLayer.File> fileList = new List<DataAccessLayer.File>();
            fileList.AddRange(files.Item1);
            fileList.AddRange(files.Item2);
            // Transfer files
            foreach (var file in fileList)
            {
                if (cancelToken.IsCancellationRequested)
                {
                    return false;
                }

                // Only files the receiver reported missing are sent. The map also collapses
                // duplicate ids in neededIds.
                if (neededIdMap.ContainsKey(file.Id))
                {
                    // One connection per file, each carrying one request and one response. The
                    // first failed or unconnected file returns false, and the form is never sent.
                    using (var client = await this.GetClientForPeer(peer, cancelToken))
                    {
                        if (client == null)
                        {
                            return false;
                        }

                        Stream writeStream = client.WriteStream;

                        var sendFileTransmitMsg = new Messages.SendFileTransmitRequest();
                        sendFileTransmitMsg.FileJSON = JsonConvert.SerializeObject(file);
                        sendFileTransmitMsg.data = await Services.Get<FileManager>().GetFileBytes(file.Location, GfDirectory.Files);

                        await this.WriteString(writeStream, this.GetMessageString(sendFileTransmitMsg));
                        string respStr = await this.ReadString(client.ReadStream);

                        var resp = this.GetMessage(respStr) as Messages.SendFileTransmitResponse;
                        if (resp == null || !resp.Success)
                        {
                            return false;
                        }
                    }
                }
            }

            // When all files are transfered transfer form
            using (var client = await this.GetClientForPeer(peer, cancelToken))
            {
                if (client == null)
                {
                    return false;
                }

                await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.SendFormTransmitRequest { FormId = formDC.Id, FormJSON = JsonConvert.SerializeObject(formDC) }));
                string respStr = await this.ReadString(client.ReadStream);

                var resp = this.GetMessage(respStr) as Messages.SendFormTransmitResponse;
                return resp != null && resp.Success;
            }
        }

        /// <summary>
        /// This will connect to the peer and ask for their EmployeeId ...
        /// </summary>
        protected async Task<Guid> SendWhoAreYou(Peer peer, CancellationToken cancelToken)
        {
            try
            {
                // Connect tos socket client
                using (var client = await this.GetClientForPeer(peer, cancelToken, OfflineTransferManagerBase.WhoAreYouTimeout))
                {
                    if (client == null)
                    {
                        return Guid.Empty;
                    }

                    // Create and write ping message
                    await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.WhoAreYouRequest()));
                   
                    string respStr = await this.ReadString(client.ReadStream);

                    var resp = this.GetMessage(respStr) as Messages.WhoAreYouResponse;
                    // A response without EmployeeId gives Guid.Empty.
                    return resp != null && resp.EmployeeId.HasValue ? resp.EmployeeId.Value: Guid.Empty;
                }
            }
            catch (System.IO.IOException)
            {
                // allow the stream to timeout check this.. another thing that could happen is the server is busy sending stuff..  need a longer taking 
                //  message heartbeat condition?
                return Guid.Empty;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Raised when a connection is received
        /// </summary>
        private async void ConnectionReceived(object sender, TcpSocketListenerConnectEventArgs args)
        {
            ITcpSocketClient client = null;

            try
            {
                client = args.SocketClient;
                client.ReadStream.ReadTimeout = OfflineTransferManagerBase.DefaultTimeoutMS;
                client.WriteStream.WriteTimeout = OfflineTransferManagerBase.DefaultTimeoutMS;

                Logger.Log(LogLevel.Debug, "OTMB before connrec readstring");
                string readMsg = await this.ReadString(client.ReadStream);
                Logger.Log(LogLevel.Debug, "OTMB after connrec readstring " + readMsg);
                var msg = this.GetMessage(readMsg);
                Logger.Log(LogLevel.Debug, "OTMB after connrec getmsg " + msg);

                // Dispatch message request and write response
                if (msg is Messages.PingRequest)
                {
                    await this.HandlePing(msg, client);
                }
                else if (msg is Messages.SendFormConfirmRequest)
                {
                    await this.HandleConfirm(msg, client);
                }
                else if (msg is Messages.SendFormTransmitRequest)
                {
                    await this.HandleSendForm(msg, client);
                }
                else if (msg is Messages.WhoAreYouRequest)
                {
                    await this.HandleWhoAreYou(msg, client);
                }
                else if (msg is Messages.CancelTransferRequest)
                {
                    this.HandleCancelRequest(msg, client);
                }
                else if (msg is Messages.SendFileTransmitRequest)
                {
                    await this.HandleSendFile((Messages.SendFileTransmitRequest)msg, client);
                }
                else
                {
                    await this.HandleBadRequest(msg, client);
                }
            }
            catch (AggregateException e)
            {
                if (e.InnerExceptions != null)
                {
                    foreach (var inner in e.InnerExceptions)
                    {
                        Logger.LogException(inner);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            // Disconnect runs whether the handler succeeded or threw, so the peer sees the end of
            // the exchange.
            if (client != null)
            {
                try
                {
                    await client.DisconnectAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        #region Service portion of offline transfer

        /// <summary>
        /// Request / Response handler for ping
        /// </summary>
        private async Task HandlePing(object msg, ITcpSocketClient client)
        {
            await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.PingResponse()));
        }

        /// <summary>
        /// Request / Response for request cancel.  Cancel does not return a response
        /// </summary>
        private void HandleCancelRequest(object msg, ITcpSocketClient client)
        {
            // No response is written. The sender's cancel connection only writes, and the pending
            // confirmation sees its token canceled.
            this._confirmCancelationTokenSource?.Cancel(false);
            this.ReceivedCallback(BusinessLayer.JargonManager.TRANSFER_STATE_CANCELLED);
        }

        /// <summary>
        /// Request / Response handler for bad request
        /// </summary>
        private async Task HandleBadRequest(object msg, ITcpSocketClient client)
        {
            await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.BadRequestResponse()));
        }

        /// <summary>
        /// Request / Response handler for confirm request
        /// </summary>
        private async Task HandleConfirm(object msg, ITcpSocketClient client)
        {
            bool failed = false;
            Messages.SendFormConfirmRequest confirmReq = (Messages.SendFormConfirmRequest)msg;
            try
            {
                var e = Services.Get<Database>().GetEmployeeById(confirmReq.SenderId.ToString());

                // The token source is stored in a field so that a CancelTransferRequest arriving
                // on a separate connection can cancel the confirmation prompt while this handler
                // is still waiting on ConfirmCallback.
                using (this._confirmCancelationTokenSource = new CancellationTokenSource())
                {
                    // See if template exists
                    var template = Services.Get<Database>().GetTemplateById(confirmReq.TemplateId.ToString());
                    // If the template is missing, the user is never prompted and the sender gets
                    // ConfirmTemplateDoesntExist.
                    if (template == null)
                    {
                        await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.SendFormConfirmResponse { ReasonCode = OfflineTransferManagerStates.ConfirmTemplateDoesntExist }));
                    }
                    else if (await this.ConfirmCallback.Invoke(confirmReq.FormName, e.FirstName + " " + e.LastName, this._confirmCancelationTokenSource.Token))
                    {
                        // Get list of needed ids
                        List<string> neededIds = new List<string>();
                        // A file is requested only if the receiver has no record with that id.
                        // Files it already holds are skipped by the sender.
                        foreach (var f in confirmReq.IncomingFiles)
                        {
                            var currFile = Services.Get<Database>().GetFileById(f.Id);
                            if (currFile == null)
                            {
                                neededIds.Add(f.Id);
                            }
                        }

                        // The form id is recorded only after the user accepts. HandleSendForm
                        // admits a form transmit only for ids found here. The lock is needed
                        // because every incoming connection runs its own ConnectionReceived, so
                        // handlers can overlap.
                        lock (this._confirmedForms)
                        {
                            this._confirmedForms.Add(confirmReq.FormId);
                        }

                        // Reply with confirmation and list of form ids still needed
                        await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.SendFormConfirmResponse { ReasonCode = OfflineTransferManagerStates.ConfirmOK, NeededFileIds = neededIds }));
                    }
                    else
                    {
                        // User didnot accept transfer or canceled transfer
                        await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.SendFormConfirmResponse { ReasonCode = OfflineTransferManagerStates.ConfirmRefused }));
                    }
                }

                this._confirmCancelationTokenSource = null;
            }
            catch (Exception ex)
            {
                failed = true;
                Logger.LogException(ex);
            }

            // Any exception in the confirm flow still answers the sender, with ConfirmFailed,
            // instead of leaving it to time out.
            if (failed)
            {
                await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.SendFormConfirmResponse { ReasonCode = OfflineTransferManagerStates.ConfirmFailed }));
            }
        }

        /// <summary>
        /// Request / Response handler for send file
        /// </summary>
        private async Task HandleSendFile(Messages.SendFileTransmitRequest sendFileReq, ITcpSocketClient client)
        {
            bool failed = false;
            try
            {
                var fileDC = JsonConvert.DeserializeObject<DataAccessLayer.File>(sendFileReq.FileJSON);
                // Guid.Parse throws on a non-Guid Id, which turns into Success = false. A non-Guid
                // AttachmentId is tolerated and simply left unset.
                var fileDef = new DrabeRia.Common.Contracts.Shared.Types.FileDef { Id = Guid.Parse(fileDC.Id), Height = fileDC.Height, Width = fileDC.Width };

                if (Guid.TryParse(fileDC.AttachmentId, out Guid attGuid))
                {
                    fileDef.AttachmentId = attGuid;
                }

                fileDef.Data = sendFileReq.data;

                await Services.Get<FileManager>().SaveFile(fileDef, null, "", GfDirectory.Files);

                await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.SendFileTransmitResponse { Success = true }));
            }
            catch (Exception ex)
            {
                failed = true;
                Logger.LogException(ex);
            }

            if (failed)
            {
                await this.WriteString(client.WriteStream, this.GetMessageString(new Messages.SendFileTransmitResponse { Success = false }));
            }
        }

        /// <summary>
        /// Request / Response handler for send form
        /// </summary>
        private async Task HandleSendForm(object msg, ITcpSocketClient client)
        {
            Messages.SendFormTransmitRequest sendFormReq = (Messages.SendFormTransmitRequest)msg;
            bool failed = false;

            try
            {
                bool confirmed;
                lock (this._confirmedForms)
                {
                    // Remove both checks and consumes the confirmation, so each accepted form id
                    // admits exactly one transmit. A second transmit for the same id, or a FormId
                    // that is not a Guid, counts as unconfirmed.
                    confirmed = Guid.TryParse(sendFormReq.FormId, out Guid formId) && this._confirmedForms.Remove(formId);
                }

                // An unconfirmed transmit goes through the catch below. The sender gets Success =
                // false and ReceivedCallback gets TRANSFER_STATE_TRANSFERFAILED.
                if (!confirmed)
                {
                    throw new InvalidOperationException("Form transmit received without a confirmed transfer");
                }

                DataAccessLayer.Form formDef = JsonConvert.DeserializeObject<DataAccessLayer.Form>(sendFormReq.FormJSON);
                // UpdateRequired is cleared on the received copy before it is stored.
                formDef.UpdateRequired = false;

                // Save form
                Services.Get<Database>().InsertOrUpdateForm(formDef);
                
                // Write response
                await WriteString(client.WriteStream, GetMessageString(new Messages.SendFormTransmitResponse { Success = true }));

                Services.Get<BusinessLayer.FormListManager>().UpdateFormByIdInList(formDef.Id);
            }
            catch (Exception ex) 
            {
                failed = true;
                Logger.LogException(ex);
            }

            if (failed)
            {
                await WriteString(client.WriteStream, GetMessageString(new Messages.SendFormTransmitResponse { Success = false }));
            }

            // Runs for every transmit, accepted or not, so the receiving UI always learns the
            // outcome.
            this.ReceivedCallback(failed ? BusinessLayer.JargonManager.TRANSFER_STATE_TRANSFERFAILED : BusinessLayer.JargonManager.TRANSFER_STATE_TRANSFERSUCCESS);
        }

        /// <summary>
        /// Request / Response handler for who are you
        /// </summary>
        private async Task HandleWhoAreYou(object msg, ITcpSocketClient client)
        {
            Stream writeStream = client.WriteStream;
            
            // CurrentUserId, when set, overrides the signed-in user as the id this device reports.
            await this.WriteString(writeStream, this.GetMessageString(new Messages.WhoAreYouResponse { EmployeeId = this.CurrentUserId ?? Services.Get<CredentialStore>().CurrentUser.Id }));
        }

        #endregion

        private string GetTextRecordId(string txtRecord)
        {
            var retval = string.Empty;

            // Takes the value from a "key=value" record; for example "id=42" gives "42". Any
            // record without exactly one '=' gives an empty string, which AddPeer then looks up as
            // an id.
            var txtRecordArr = txtRecord.Split('=');

            if (txtRecordArr.Length == 2)
            {
                retval = txtRecordArr[1];
            }

            return retval;
        }

        /// <summary>
        /// Make an attempt to construct a peer from by looking up employce from shared dbs ... this 
        /// </summary>
        protected void AddPeer(string host, int port, string txtRecord)
        {
            this.AddPeer(new Peer { Host = host, Port = port, Id = this.GetTextRecordId(txtRecord) });
        }

        /// <summary>
        ///  given a peer will try to lookup employee and populate more fields and add it to media collection so 
        ///  its available by the UI
        /// </summary>
        protected void AddPeer(Peer peer)
        {
            //// Should never get an update from ourselves but if for some reason this does happen ignore it
            //    (Duplicate key issue could happen if removed url based peer added then we get updates I don't think we ever remove those）
            if (String.Equals(peer.Id, Services.Get<CredentialStore>().CurrentUser.Id.ToString()))
            {
                return;
            }
            else
            {
                var e = Services.Get<Database>().GetEmployeeById(peer.Id);
                // Peers whose id is unknown to the local database are silently not added.
                if (e != null)
                {
                    peer.Name = e.FirstName + " " + e.LastName;
                    peer.FirstName = e.FirstName;
                    peer.LastName = e.LastName;

                    // Update observable collection ton UI Thread for UI access
                    Threads.InvokeToUIThread(() =>
                    {
                        this.Peers.Add(peer);
                    });
                }
            }
        }

        /// <summary>
        ///  Instead of lookin up employee from shared db ... this is for the case where we get no peer id and we need to simply close
        ///  the peer connection
        /// </summary>
        protected void RemovePeer(string host, int port, string txtRecord)
        {
            this.RemovePeer(new Peer { Host = host, Port = port, Id = this.GetTextRecordId(txtRecord) });
        }

        /// <summary>
        ///  removes the given peer from the collection so it is no longer available in the UI
        /// </summary>
        protected void RemovePeer(Peer peer)
        {
            // Update observable collection ton UI Thread for UI access
            Threads.InvokeToUIThread(() =>
            {
                // Removal relies on the collection's equality for Peer, since a new Peer instance
                // is built from host, port and record.
                this.Peers.Remove(peer);
            });
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose method for implement of IDisposable pattern
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Releases the pending confirmation token source and the listener. The same path runs
            // from the finalizer.
            this._confirmCancelationTokenSource?.Dispose();
            this._serverSocket?.Dispose();
        }

        /// <summary>
        /// Standard finalizer for the IDispose interface and destructor for the class
        /// </summary>
        ~OfflineTransferManagerBase()
        {
            this.Dispose(false);
        }

        #endregion
    }
}
