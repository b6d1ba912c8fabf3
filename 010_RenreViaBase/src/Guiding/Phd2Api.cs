/*
 * Connects the guiding base class to an external guider over a line-based JSON message channel.
 * Notifications arrive on the transfer's event, are split into one JSON object per line, and are
 * typed by their Event name. They update the shared State and SettleState properties, which
 * EnsureGuiding, StartLooping and BeginGuiding poll instead of waiting on replies. Outgoing
 * commands are serialized method/params objects. SendMessage retries a command until a reply
 * arrives and returns it as a dynamic JSON object; the other senders use the transfer directly and
 * ignore or test the raw reply.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenreVia.Base.SimpleSettings;
using RenreVia.Base.Utilities;

namespace RenreVia.Base.Guiding
{
    /// <summary>
    /// Guide state and settle state are driven by incoming notifications, so commands sent here
    /// usually take effect only when a later notification changes State.
    /// </summary>
    public sealed class Phd2Api : GuidingBase
    {
        /// <summary>
        /// Owned by this instance: disposed and nulled in Dispose, so any call after disposal has
        /// no transfer to use.
        /// </summary>
        private IMessageTransfer _messageTransfer;
        /// <summary>
        /// Counter for request ids, advanced only by Dither.
        /// </summary>
        private int _messageCount;
        /// <summary>
        /// Name of the previous notification, used only to decide whether the next one is logged at
        /// Info or at Verbose level.
        /// </summary>
        private string _lastEvent;

        public override string ApplicationName => "PHD2";

        /// <summary>
        /// Builds the transfer from the guiding settings singleton (host and port), wrapped for
        /// logging when guiding verbosity is on.
        /// </summary>
        public Phd2Api() : this(CreateMessageTransfer())
        {
           
        }

        private static PortMessageTransfer CreateMessageTransfer()
        {
            return new PortMessageTransfer(SimpleSettings<GuidingSettings>.Instance.PHD2Host,
                SimpleSettings<GuidingSettings>.Instance.PHD2Port).WrapForLoggingIfVerbose(VerboseType.Guiding);
        }

        /// <summary>
        /// The handlers are attached here, before any Connect, so notifications sent right after
        /// connecting already update State.
        /// </summary>
        public Phd2Api(IMessageTransfer messageTransfer)
        {
            _messageTransfer = messageTransfer;
            _messageTransfer.NotificationReceived += MessageTransferOnNotificationReceived;
            _messageTransfer.ConnectionLost += MessageTransferOnConnectionLost;
        }

        /// <summary>
        /// Resets both states to the same values DisconnectImpl uses, then lets the base class
        /// react to the lost connection.
        /// </summary>
        private void MessageTransferOnConnectionLost(object sender, EventArgs e)
        {
            Logger.Warn("Connection to PHD2 lost");
            SettleState = SettleState.Unknown;
            State = GuideState.Stopped;
            ConnectionLost();
        }

        /// <summary>
        /// Each subclass name must equal the Event value it stands for, because GetEventType
        /// matches on nameof; renaming a class silently sends that event to the base type.
        /// </summary>
        private class EventBase
        {
            public string Event { get; set; }
            public string Host { get; set; }
            public double Timestamp { get; set; }
            public int Inst { get; set; }

        }

        private class AppState : EventBase
        {
            public string State { get; set; }
        }

        private class Version : EventBase
        {
            public string PHDVersion { get; set; }
            public string PHDSubver { get; set; }
            public string MsgVersion { get; set; }
        }

        private class HasCoords : EventBase
        {
            public double X { get; set; }
            public double Y { get; set; }

        }

        private class HasMount : EventBase
        {
            public string Mount { get; set; }
        }
        private class LockPositionSet : HasCoords
        {
        }

        private class CalibrationComplete : HasMount
        {
        }

        private class StarSelected : HasCoords
        {
        }

        private class StartGuiding : EventBase
        {
        }

        private class Paused : EventBase
        {
        }

        private class StartCalibration : HasMount
        {
        }

        private class CalibrationFailed : EventBase
        {
            public string Reason { get; set; }
        }

        private class CalibrationDataFlipped : HasMount
        {
        }

        private class LoopingExposures : EventBase
        {
            public int Frame { get; set; }
        }

        private class LoopingExposuresStopped : EventBase
        {
        }

        private class SettleBegin : EventBase
        {
        }

        private class Settling : EventBase
        {
            public double Distance { get; set; }
            public double Time { get; set; }
            public double SettleTime { get; set; }
            public bool StarsLocked { get; set; }
        }

        private class SettleDone : EventBase
        {
            public int Status { get; set; }
            public string Error { get; set; }
            public int TotalFrames { get; set; }
            public int DroppedFrames { get; set; }
        }

        private class StarLost : EventBase
        {
            public int Frame { get; set; }
            public double Time { get; set; }
            public double StarMass { get; set; }
            public double SNR { get; set; }
            public double AvgDist { get; set; }
            public int ErrorCode { get; set; }
            public string Status { get; set; }
        }

        private class GuidingStopped : EventBase
        {
        }

        private class Resumed : EventBase
        {
        }
        private class GuideStep : EventBase
        {
            public int Frame { get; set; }
            public double Time { get; set; }
            public string Mount { get; set; }
            public double dx { get; set; }
            public double dy { get; set; }
            public double RADistanceRaw { get; set; }
            public double DecDistanceRaw { get; set; }
            public double RADistanceGuide { get; set; }
            public double DecDistanceGuide { get; set; }
            public double RADuration { get; set; }
            public string RADirection { get; set; }
            public double DECDuration { get; set; }
            public string DECDirection { get; set; }
            public double StarMass { get; set; }
            public double SNR { get; set; }
            public double AvgDist { get; set; }
            public bool RALimited { get; set; }
            public bool DecLimited { get; set; }
            public int ErrorCode { get; set; }
        }

        private class GuidingDithered : EventBase
        {
            public double dx { get; set; }
            public double dy { get; set; }
        }

        private class LockPositionLost : EventBase
        {
        }

        private class Alert : EventBase
        {
            public string Message { get; set; }
            public string Type { get; set; }
        }

        /// <summary>
        /// Value is declared as object because the parameter can hold values of different JSON
        /// kinds.
        /// </summary>
        private class GuideParamChange : EventBase
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }

        /// <summary>
        /// One notification payload may carry several events: "a\r\nb\r\n" splits into "a" and "b",
        /// and empty pieces from the CR/LF pair are dropped.
        /// </summary>
        private void MessageTransferOnNotificationReceived(object sender, GenericEventArgs<string> e)
        {
          
            var jsonStrings = e.EventData.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

            foreach (var jsonString in jsonStrings)
            {
                Logger.Verbose(VerboseType.Guiding, () => $"PHD2 Notification received : {jsonString}");

                // The line is parsed twice, first loosely to read the Event name and then into the
                // concrete type that name selects.
                var json = JObject.Parse(jsonString);
                var eventType = GetEventType((json.GetValue("Event")).ToString());
                // An unrecognised Event name yields a plain EventBase, which ProcessNotification
                // logs and then ignores because no switch case matches it.
                var typedEvent = (EventBase) JsonConvert.DeserializeObject(jsonString, eventType);
                ProcessNotification(typedEvent);
            }
        }

        /// <summary>
        /// Maps each typed event onto the State and SettleState properties; event types without a
        /// case here, such as Alert or Version, change nothing.
        /// </summary>
        private void ProcessNotification(EventBase typedEvent)
        {
            // The null-conditional keeps a null event from throwing; it is logged with an empty
            // name and matches no case.
            var eventType = typedEvent?.Event;

            // A repeated event name, such as a run of GuideStep notifications, is logged at Info
            // only the first time and at Verbose after that.
            if (eventType != _lastEvent)
            {
                Logger.Info($"Event received from PHD2 : {eventType}");
            }
            else
            {
                Logger.Verbose(VerboseType.General, () => $"Event received from PHD2 : {eventType}");
            }

            _lastEvent = eventType;

            switch (typedEvent)
            {
                case AppState appState:
                    // The text must parse to a GuideState member, for example "Looping"; any other
                    // text leaves State unchanged and is only logged.
                    if (Enum.TryParse(appState.State, out GuideState guideState))
                    {
                        State = guideState;
                    }
                    else
                    {
                        Logger.Debug($"Unknown {nameof(AppState)} {appState.State} from PHD2");
                    }

                    break;
                case GuideStep guideStep:
                    State = GuideState.Guiding;
                    // A guide step settles an Unknown settle state, for example after a connect or
                    // a failed settle, but leaves Settling or Dithering alone so a running settle
                    // is not cut short.
                    if (SettleState == SettleState.Unknown)
                    {
                        SettleState = SettleState.Settled;
                    }

                    break;
                case Paused paused:
                    State = GuideState.Paused;
                    break;
                case StartCalibration calib:
                    State = GuideState.Calibrating;
                    break;
                case LoopingExposures looping:
                    State = GuideState.Looping;
                    break;
                case LoopingExposuresStopped stopped:
                    State = GuideState.Stopped;
                    break;
                case StarLost lost:
                    State = GuideState.LostLock;
                    break;
                case SettleBegin SettleBegin:
                    SettleState = SettleState.Settling;
                    break;
                case Settling Settling:
                    SettleState = SettleState.Settling;
                    SettlingInfo =
                        $"{Settling.Distance:F1}px for {Settling.Time:F1}/{Settling.SettleTime:F1}s";
                    break;
                case SettleDone SettleDone:
                    // Status 0 means the settle succeeded; any other status resets to Unknown,
                    // which a later GuideStep will turn into Settled.
                    SettleState = SettleDone.Status == 0 ? SettleState.Settled : SettleState.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Maps an Event name to the class that deserializes it, with EventBase as the fallback for
        /// names not listed.
        /// </summary>
        private static Type GetEventType(string eventType)
        {
            switch (eventType)
            {
                case nameof(AppState):
                    return typeof(AppState);
                case nameof(Version):
                    return typeof(Version);
                case nameof(LockPositionSet):
                    return typeof(LockPositionSet);
                case nameof(CalibrationComplete):
                    return typeof(CalibrationComplete);
                case nameof(StarSelected):
                    return typeof(StarSelected);
                case nameof(StartGuiding):
                    return typeof(StartGuiding);
                case nameof(Paused):
                    return typeof(Paused);
                case nameof(StartCalibration):
                    return typeof(StartCalibration);
                case nameof(CalibrationFailed):
                    return typeof(CalibrationFailed);
                case nameof(CalibrationDataFlipped):
                    return typeof(CalibrationDataFlipped);
                case nameof(LoopingExposures):
                    return typeof(LoopingExposures);
                case nameof(LoopingExposuresStopped):
                    return typeof(LoopingExposuresStopped);
                case nameof(SettleBegin):
                    return typeof(SettleBegin);
                case nameof(Settling):
                    return typeof(Settling);
                case nameof(SettleDone):
                    return typeof(SettleDone);
                case nameof(StarLost):
                    return typeof(StarLost);
                case nameof(GuidingStopped):
                    return typeof(GuidingStopped);
                case nameof(Resumed):
                    return typeof(Resumed);
                case nameof(GuideStep):
                    return typeof(GuideStep);
                case nameof(GuidingDithered):
                    return typeof(GuidingDithered);
                case nameof(LockPositionLost):
                    return typeof(LockPositionLost);
                case nameof(Alert):
                    return typeof(Alert);
                case nameof(GuideParamChange):
                    return typeof(GuideParamChange);
                default:
                    return typeof(EventBase);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The null-conditional and the reset to null let Dispose run twice without disposing
            // the transfer again.
            _messageTransfer?.Dispose();
            _messageTransfer = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sends a dither with a nested settle object; for example settlePixels 1.5, settleMin 10
        /// and settleMax 60 give params [pixels, ra_only, {pixels:1.5, time:10, timeout:60}].
        /// </summary>
        public override void Dither(float pixels, bool ra_only, float settlePixels, float settleMin,
            float settleMax)
        {
            Logger.Info($"Requesting dither from PHD2 {pixels}, {ra_only}, {settlePixels}, {settleMin}, {settleMax}");
            var msg = new message()
            {
                method = "dither",
                @params = new object[]
                {
                    pixels, ra_only,
                    new settleParams()
                    {
                        pixels = settlePixels,
                        time = settleMin,
                        timeout = settleMax
                    }
                }
            };
            // Prefix increment, so the first dither carries id 1.
            msg.id = ++_messageCount;
            // Set before sending so the settle is in progress from the caller's view; later
            // SettleBegin, Settling and SettleDone notifications move it on.
            SettleState = SettleState.Dithering;
            // The reply is not read, so success or failure of the dither shows only through later
            // notifications.
            _messageTransfer.SendMessage(JsonConvert.SerializeObject(msg), 5000);
        }

        /// <summary>
        /// Polls State once a second and sends each step only once per call: connect and loop when
        /// Stopped, find star and guide when Looping or LostLock. It returns true on Guiding and
        /// false on a failed step or a stuck state; cancelling the delay throws instead of
        /// returning.
        /// </summary>
        public override async Task<bool> EnsureGuiding(CancellationToken cancellationToken)
        {
            return await Task.Run(async () =>
            {
                // The first pass finds the state unchanged and sets count to 1, so a state that
                // never changes fails on the 16th pass, about 15 seconds in, or on the 241st pass
                // while Calibrating.
                var lastState = State;
                var count = 0;
                var _started = false;
                var _guideRequested = false;
                while (true)
                {
                    var state = State;
                    if (state == lastState)
                    {
                        count++;
                    }
                    else
                    {
                        lastState = state;
                        count = 0;
                    }

                    if (count > (state == GuideState.Calibrating ? 240 : 15))
                    {
                        return
                            Fail($"PHD2 has been stuck in state {state} for {count}s");
                    }

                    switch (state)
                    {
                        case GuideState.Stopped:
                            // The flag keeps a Stopped state that lingers after loop was requested
                            // from sending connect and loop again; the stuck counter ends the wait
                            // instead.
                            if (!_started)
                            {
                                if (!await EnsureHardwareConnected())
                                {
                                    return Fail("PHD2 failed to connect hardware");
                                }

                                if (!await StartLooping())
                                {
                                    return Fail("PHD2 could not start looping");
                                }
                            }

                            _started = true;
                            break;
                        case GuideState.Looping:
                        case GuideState.LostLock:
                            // Same pattern as _started: the star search and guide request go out
                            // once, and later passes only wait for notifications to change State.
                            if (!_guideRequested)
                            {
                                if (!FindStar())
                                {
                                    return Fail("PHD2 could not find a star");
                                }

                                if (!BeginGuiding())
                                {
                                    return Fail(
                                        $"PHD2 could not begin guiding, state is {State}");
                                }
                            }

                            _guideRequested = true;
                            break;
                        case GuideState.Guiding:
                            return true;
                        case GuideState.Paused:
                            if (!UnPause())
                            {
                                return Fail("PHD2 could not unpause");
                            }

                            break;
                        case GuideState.Calibrating:
                        // These states need no action and only wait, still bounded by the stuck
                        // counter.
                        case GuideState.Unknown: // until the guider's AppState arrives after connecting
                            break;
                        default:
                            // Any other GuideState value ends the call with an exception rather
                            // than a false result.
                            throw new ArgumentOutOfRangeException();
                    }

                    // Throws when the token is cancelled, ending the task as cancelled rather than
                    // returning false.
                    await Task.Delay(1000, cancellationToken);
                }
            });
        }

        /// <summary>
        /// Sends stop_capture through the retrying sender and reports success at once; State
        /// changes only when notifications arrive.
        /// </summary>
        public override Task<bool> StopGuiding(CancellationToken cancellationToken)
        {
            SendMessage("stop_capture");
            return Task.FromResult(true);
        }

        /// <summary>
        /// Lower-case property names are serialized as written, so the JSON carries "method",
        /// "params" and "id"; the @ only lets the C# keyword serve as an identifier.
        /// </summary>
        private class message
        {
            public string method { get; set; }
            public object @params { get; set; }
            public int id { get; set; }
        }

        private class settleParams
        {
            public double pixels { get; set; }
            public double time { get; set; }
            public double timeout { get; set; }
        }

        /// <summary>
        /// Logs the reason as a warning and returns false so callers can return Fail(...) in one
        /// step.
        /// </summary>
        private bool Fail(string s)
        {
            Logger.Warn(s);
            return false;
        }

        /// <summary>
        /// Always reports success; a missing reply throws from SendMessage rather than returning
        /// false.
        /// </summary>
        private bool UnPause()
        {
            Logger.Info("Requesting unpause from PHD2");
            SendMessage("set_paused", false);
            return true;
        }

        /// <summary>
        /// Requests guiding with settle values of 2 pixels, 10 seconds and a 60 second timeout.
        /// </summary>
        private bool BeginGuiding()
        {
            Logger.Info("Requesting guiding start from PHD2");
            var response = SendMessage("guide", new settleParams()
            {
                pixels = 2.0f,
                time = 10f,
                timeout = 60f
            });

            // A non-zero reply can still count as success when a notification has already set
            // State to Guiding.
            return response.result == 0 || State == GuideState.Guiding;
        }

        /// <summary>
        /// A lock position with two values (x, y) means a star is already selected, so find_star is
        /// sent only when there is none.
        /// </summary>
        private bool FindStar()
        {
            var lockPositionResponse = SendMessage("get_lock_position");
            if (lockPositionResponse.result != null && lockPositionResponse.result?.Count == 2)
            {
                return true;
            }

            var findStarResponse = SendMessage("find_star");
            // Succeeds only when the reply's result has exactly two elements; a missing result
            // gives null and so false.
            return findStarResponse?.result?.Count == 2 ?? false;
        }

        /// <summary>
        /// Returns the parsed reply as dynamic so callers can read response.result directly. It
        /// makes up to five attempts, each a fresh message whose id keeps its default 0.
        /// </summary>
        private dynamic SendMessage(string method, params object[] parameters)
        {
            for (var retries = 0; retries < 5; retries++)
            {
                var toSend = new message()
                {
                    method = method,
                    @params = parameters
                };
                var transfer =
                    _messageTransfer.SendMessage(JsonConvert.SerializeObject(toSend), 5000);

                // A null reply is retried; any non-null reply, even one reporting an error, is
                // returned on the first attempt.
                if (transfer != null)
                {
                    return JObject.Parse(transfer);
                }
            }

            // After five null replies the method and its parameters are joined into the message,
            // for example "set_paused(False)".
            throw new Exception($"PHD failed to respond (after retries) to : {method}({string.Join(", ", parameters)})");
        }

        /// <summary>
        /// Sends loop without checking the reply, then checks State five times one second apart;
        /// only a notification can make it pass, and it gives up after about five seconds.
        /// </summary>
        private async Task<bool> StartLooping()
        {
            Logger.Info("Requesting start looping from PHD2");
            _messageTransfer.SendMessage(JsonConvert.SerializeObject(new message()
            {
                method = "loop",
                @params = new object[] {true}
            }), 5000);

            for (var i = 0; i < 5; i++)
            {
                // Calibrating or Guiding also count as success because the guider may already be
                // past looping when this is called.
                if (State == GuideState.Looping || State == GuideState.Calibrating || State == GuideState.Guiding)
                {
                    return true;
                }

                await Task.Delay(1000);
            }

            return false;
        }


        /// <summary>
        /// Asks first so an already connected guider is not sent set_connected. It then checks
        /// again five times one second apart, each check being a fresh get_connected request.
        /// </summary>
        private async Task<bool> EnsureHardwareConnected()
        {
            if (IsHardwareConnected())
            {
                return true;
            }

            Logger.Info("Requesting hardware connect from PHD2");
            _messageTransfer.SendMessage(JsonConvert.SerializeObject(new message()
            {
                method = "set_connected",
                @params = new object[] {true}
            }), 5000);


            for (var i = 0; i < 5; i++)
            {
                if (IsHardwareConnected())
                {
                    return true;
                }

                await Task.Delay(1000);
            }

            return false;
        }


        /// <summary>
        /// A null or empty reply counts as not connected, so a silent guider makes
        /// EnsureHardwareConnected keep polling instead of throwing.
        /// </summary>
        private bool IsHardwareConnected()
        {
            var transfer =
                _messageTransfer.SendMessage(JsonConvert.SerializeObject(new message()
                {
                    method = "get_connected",
                    @params = new object[0]
                }), 5000);

            if (string.IsNullOrEmpty(transfer))
            {
                return false;
            }

            dynamic response = JObject.Parse(transfer);
            // The result token's value is converted to bool by the return; for example a reply
            // with "result":true gives true.
            return response.result.Value;
        }

        /// <summary>
        /// Only opens the transfer; State stays as it is until the guider sends an AppState
        /// notification.
        /// </summary>
        protected override bool ConnectImpl()
        {
            var connect = _messageTransfer.Connect();
            Logger.Info($"Tried to connect to PHD2, result was {connect}");
            return connect;
        }

        /// <summary>
        /// Both states are reset before the transfer closes, so a later EnsureGuiding call starts
        /// from Stopped.
        /// </summary>
        protected override bool DisconnectImpl()
        {
            Logger.Info($"Disconnected from PHD2");
            SettleState = SettleState.Unknown;
            State = GuideState.Stopped;
            return _messageTransfer.Disconnect();
        }
    }
}
