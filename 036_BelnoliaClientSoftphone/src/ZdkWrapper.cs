/*
 * Wraps a ZDK_NET softphone context and one SIP account as a phone control that raises
 * property-change, registration, call-offered and network-quality events. Init applies proxy
 * settings and hooks the context events. If the SDK is not yet activated, Init starts activation
 * and OnZContextActivationCompleted continues on success; if it is already activated, Init starts
 * ContextThread directly. ContextThread starts the context, then builds, configures and registers
 * the account, then reloads saved audio settings from the registry. SDK callbacks then turn
 * account status into RegisterState, which drives HealthDetails and State, and turn call events
 * into State changes and quality reports. The context, its event handler, the translation context
 * and the trace switch are static and shared by every instance; the account and feedback object
 * belong to each instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using ZDK_NET;

namespace Belnolia.Client.Softphone
{
    /// <summary>
    /// Implements IPhoneControl on top of the SDK. Most members go through the static ZContext or
    /// the per-instance ZAccount, and calls made before ContextThread has created the account fall
    /// into their catch blocks.
    /// </summary>
    public class ZdkWrapper : IPhoneControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Created once in the static constructor and used by Translate for every user-visible
        /// status text.
        /// </summary>
        private static TranslationContext m_TranslationContext;
        private static TraceSwitch m_TraceSwitch;
        /// <summary>
        /// Stays null until ContextThread succeeds in starting the context, so Muted, Answer and
        /// Hangup rely on their catch blocks to cope with an unready account.
        /// </summary>
        private ZDK_NET.Account ZAccount;
        /// <summary>
        /// Static, so a second Init replaces the handler held here, and Dispose detaches only from
        /// the handler currently stored.
        /// </summary>
        private static ZDK_NET.ContextEventsHandler ZCtxEventHandler;
        /// <summary>
        /// One context for the process, created in the static constructor; Dispose stops it for
        /// every instance at once.
        /// </summary>
        private static ZDK_NET.Context ZContext;

        // 20130711 -- Configure input/output levels threshold
        private double m_MinInputLevel = 0.0;
        /// <summary>
        /// Only stored here and handed to the configuration dialog when it opens; nothing else in
        /// this class reads it.
        /// </summary>
        public double MinInputLevel
        {
            get { return m_MinInputLevel; }
            set { m_MinInputLevel = value; }
        }
        private double m_MinOutputLevel = 0.0;
        public double MinOutputLevel
        {
            get { return m_MinOutputLevel; }
            set { m_MinOutputLevel = value; }
        }

        /// <summary>
        /// Depends on the static constructor having created m_TranslationContext, which always
        /// happens before any instance member runs.
        /// </summary>
        private static string Translate(string text)
        {
            return m_TranslationContext.Translate(text);
        }

        private RegisterState m_RegisterState;
        /// <summary>
        /// The setter acts only when the value changes. It maps each registration state to a
        /// translated health text and a State, and only Registered gives State.Up. The
        /// HealthDetails and State setters raise their own PropertyChanged before "RegisterState"
        /// is raised and RegisterStateChanged is called. A value outside the listed cases still
        /// raises both notifications but leaves HealthDetails and State untouched.
        /// </summary>
        public RegisterState RegisterState
        {
            get { return m_RegisterState; }
            internal set
            {
                if (m_RegisterState != value)
                {
                    m_RegisterState = value;
                    switch (m_RegisterState)
                    {
                        case RegisterState.Failure:
                            HealthDetails = Translate("Registration failure");
                            State = State.Down;
                            break;
                        case RegisterState.NotRegistered:
                            HealthDetails = Translate("Not registered");
                            State = State.Down;
                            break;
                        case RegisterState.Registered:
                            HealthDetails = Translate("Successfully registered");
                            State = State.Up;
                            break;
                        case RegisterState.Registering:
                            HealthDetails = Translate("Registration in progress");
                            State = State.Down;
                            break;
                        case RegisterState.UnRegistered:
                            HealthDetails = Translate("Unregistered");
                            State = State.Down;
                            break;
                        case RegisterState.Unregistering:
                            HealthDetails = Translate("Unregistering");
                            State = State.Down;
                            break;
                    }
                    FirePropertyChanged("RegisterState");
                    if (RegisterStateChanged != null)
                    {
                        RegisterStateChanged(m_RegisterState);
                    }
                }
            }
        }

        private ZdkNetworkQualityFeedback m_ZdkNetworkQualityFeedback;
        /// <summary>
        /// The setter casts to ZdkNetworkQualityFeedback, so any other INetworkQualityFeedback
        /// implementation throws InvalidCastException, while null passes the cast. It always raises
        /// PropertyChanged, even when the same object is assigned again.
        /// </summary>
        public INetworkQualityFeedback NewtworkQualityFeedback
        {
            get { return m_ZdkNetworkQualityFeedback; }
            internal set
            {
                m_ZdkNetworkQualityFeedback = (ZdkNetworkQualityFeedback)value;
                FirePropertyChanged("NewtworkQualityFeedback");
            }
        }
        private string m_HealthDetails;
        /// <summary>
        /// Raises PropertyChanged only when the text actually changes. OnCallNetworkStatistics
        /// writes m_HealthDetails directly, so its updates raise no notification until the next
        /// change made through this setter.
        /// </summary>
        public string HealthDetails
        {
            get { return m_HealthDetails; }
            internal set
            {
                if (m_HealthDetails != value)
                {
                    m_HealthDetails = value;
                    FirePropertyChanged("HealthDetails");
                }
            }
        }
        private State m_State;
        /// <summary>
        /// Only changes raise PropertyChanged. Registration sets Up or Down, and call events set
        /// OnCall, Ringing, Held, Disrupted or back to Up.
        /// </summary>
        public State State
        {
            get { return m_State; }
            internal set
            {
                if (m_State != value)
                {
                    m_State = value;
                    FirePropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Acts on the first active call only. With no account, or with no active call (First
        /// throws on an empty collection), the getter returns false and the setter does nothing.
        /// </summary>
        public bool Muted
        {
            get
            {
                try { return ZAccount.GetActiveCalls().First().Muted; }
                catch { }
                return false;
            }
            set
            {
                // Any exception from the call lookup is swallowed, and PropertyChanged is still
                // raised after a failed or unchanged set.
                try { ZAccount.GetActiveCalls().First().Muted = value; }
                catch { }
                FirePropertyChanged("Muted");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event NetworkQualityFeedbackChangedDelegate NetworkQualityFeedbackChanged;
        public event RegisterStateChangedDelegate RegisterStateChanged;
        public event CallOfferedDelegate CallOffered;

        /// <summary>
        /// Runs the handlers on the caller's thread, which for most state changes is an SDK
        /// callback or ContextThread rather than the thread that created this object.
        /// </summary>
        private void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        /// <summary>
        /// Runs once, before the first instance or static member is used, so the shared context and
        /// tracing exist before Init. The switch level comes from the application's trace
        /// configuration under the name "Belnolia.Client.Softphone".
        /// </summary>
        static ZdkWrapper()
        {
            m_TranslationContext = new TranslationContext("TaltaNo");
            m_TraceSwitch = new TraceSwitch("Belnolia.Client.Softphone", "");
            Trace.WriteLineIf(m_TraceSwitch.TraceInfo, "Info tracing active", "ZdkControl");
            Trace.WriteLineIf(m_TraceSwitch.TraceVerbose, "Verbose tracing active", "ZdkControl");
            ZContext = new ZDK_NET.Context();
        }

        private string m_ActivationUser;
        public string ActivationUser
        {
            get { return m_ActivationUser; }
            set { m_ActivationUser = value; }
        }
        private string m_ActivationPassword;
        public string ActivationPassword
        {
            get { return m_ActivationPassword; }
            set { m_ActivationPassword = value; }
        }
        /// <summary>
        /// Passed as the cache file argument to StartSDK when Init finds the SDK not yet activated.
        /// </summary>
        private string m_ActivationCacheFile = "zdklic";
        public string ActivationCacheFile
        {
            get { return m_ActivationCacheFile; }
            set { m_ActivationCacheFile = value; }
        }
        private string m_RegistrationUser;
        public string RegistrationUser
        {
            get { return m_RegistrationUser; }
            set { m_RegistrationUser = value; }
        }
        private string m_RegistrationPassword;
        public string RegistrationPassword
        {
            get { return m_RegistrationPassword; }
            set { m_RegistrationPassword = value; }
        }
        private string m_RegistrationDomain;
        public string RegistrationDomain
        {
            get { return m_RegistrationDomain; }
            set { m_RegistrationDomain = value; }
        }
        private bool m_StunAllowOnPrivateAddress;
        public bool StunAllowOnPrivateAddress
        {
            get { return m_StunAllowOnPrivateAddress; }
            set { m_StunAllowOnPrivateAddress = value; }
        }
        private bool m_StunAllowWithPrivateSipServer;
        public bool StunAllowWithPrivateSipServer
        {
            get { return m_StunAllowWithPrivateSipServer; }
            set { m_StunAllowWithPrivateSipServer = value; }
        }

        private bool m_StunEnabled;
        public bool StunEnabled
        {
            get { return m_StunEnabled; }
            set { m_StunEnabled = value; }
        }
        private string m_StunServer;
        public string StunServer
        {
            get { return m_StunServer; }
            set { m_StunServer = value; }
        }
        private int m_StunPort;
        public int StunPort
        {
            get { return m_StunPort; }
            set { m_StunPort = value; }
        }
        private int m_StunRefresh;
        public int StunRefresh
        {
            get { return m_StunRefresh; }
            set { m_StunRefresh = value; }
        }
        private double m_InputEnergyLevel;
        public double InputEnergyLevel
        {
            get { return m_InputEnergyLevel; }
        }
        private double m_OutputEnergyLevel;
        public double OutputEnergyLevel
        {
            get { return m_OutputEnergyLevel; }
        }
        /// <summary>
        /// Entries may be separated by ';', ',' or '|', and empty entries are skipped. Each entry
        /// is parsed by Enum.TryParse, which is case-sensitive here and also accepts numeric
        /// strings; entries that do not parse are dropped silently. For example "PCMA,,G729" yields
        /// two entries, PCMA and G729.
        /// </summary>
        private string m_AllowedCodecs = "PCMA,G729";
        public string AllowedCodecs
        {
            get { return m_AllowedCodecs; }
            set { m_AllowedCodecs = value; }
        }
        private string m_ProxySettings;
        /// <summary>
        /// Null leaves the SDK proxy untouched. "system" or "none" (any case) select the system or
        /// direct mode, and any other text is read as host;port;username;password.
        /// </summary>
        public string ProxySettings
        {
            get { return m_ProxySettings; }
            set { m_ProxySettings = value; }
        }

        /// <summary>
        /// Every property read by ContextThread must be set before this call. ContextThread reads
        /// them later on its own thread, so setting them afterwards only works if it happens before
        /// that thread gets to them.
        /// </summary>
        public void Init()
        {
            if (m_ProxySettings != null)
            {
                ZDK_NET.ProxyConfig proxyConfig = null;
                if (m_ProxySettings.Equals("system", StringComparison.OrdinalIgnoreCase))
                {
                    proxyConfig = ZContext.ProxyManager.CreateProxyConfig(ZDK_NET.ProxyProtocolType.HTTP, ZDK_NET.ProxyModeType.UseSystemProxyConfig, null, 0, null, null);
                }
                else if (m_ProxySettings.Equals("none", StringComparison.OrdinalIgnoreCase))
                {
                    proxyConfig = ZContext.ProxyManager.CreateProxyConfig(ZDK_NET.ProxyProtocolType.HTTP, ZDK_NET.ProxyModeType.Direct, null, 0, null, null);
                }
                else
                {
                    //expected: host;port;username;password
                    string[] settings = m_ProxySettings.Split(new char[] { ';' }, 4);
                    // The split is limited to four parts, so a password containing ';' stays
                    // whole: "proxy;8080;user;a;b" gives host "proxy", port 8080, user "user" and
                    // password "a;b". With fewer than two parts settings[1] throws
                    // IndexOutOfRangeException, and a non-numeric port makes uint.Parse throw;
                    // both exceptions leave Init.
                    proxyConfig = ZContext.ProxyManager.CreateProxyConfig(ZDK_NET.ProxyProtocolType.HTTP, ZDK_NET.ProxyModeType.ManualProxy, settings[0], uint.Parse(settings[1]), settings.Length > 2 ? settings[2] : null, settings.Length > 3 ? settings[3] : null);
                }
                // Only skips the apply step if CreateProxyConfig itself returns null.
                if (proxyConfig != null)
                {
                    ZContext.ProxyManager.SetProxyConfig(proxyConfig);
                    Trace.WriteLine("Proxy set", "ZdkControl");
                }
            }

            // The handler holds delegates to this instance, which keeps the instance reachable
            // from the static field until Dispose removes the activation subscription.
            ZCtxEventHandler = new ContextEventsHandler();
            ZCtxEventHandler.OnContextActivationCompleted += OnZContextActivationCompleted;
            ZCtxEventHandler.OnContextSecureCertStatus += OnZContextSecureCertError;

            // The listener is registered before StartSDK runs, so the activation completion it
            // raises can reach OnZContextActivationCompleted.
            ZContext.SetStatusListener(ZCtxEventHandler);

            // When activation is needed, Init only traces the StartSDK result text, and the
            // account is set up later from the activation callback. When the SDK is already
            // activated, ContextThread runs on a new foreground thread, which keeps the process
            // alive until it returns.
            if (!ZContext.Activation.Activated)
            {
                Trace.WriteLine(ZContext.Activation.StartSDK(m_ActivationCacheFile, m_ActivationUser, m_ActivationPassword).Text, "ZdkControl");
            }
            else
            {
                new System.Threading.Thread(ContextThread).Start();
            }
        }

        /// <summary>
        /// Runs on its own thread because starting the context and loading settings can block;
        /// LoadSettingsFromStorage alone can sleep for up to two seconds.
        /// </summary>
        private void ContextThread()
        {
            // The SIP port, RTP port and user agent are fixed here rather than taken from
            // properties, and they must be set before StartContext.
            ZContext.Configuration.SIPUdpPort = 5069;
            ZContext.Configuration.RTPPort = 10000;
            ZContext.Configuration.UserAgent = "ZdkNCS";
            ZDK_NET.Result zContextResult = ZContext.StartContext();
            if (zContextResult.Code == ZDK_NET.ResultCode.Success)
            {
                // The audio listener is attached only after the context has started, and it feeds
                // OnEnergyLevelChange.
                ZDK_NET.AudioEventsHandler zAudioEventHandler = new ZDK_NET.AudioEventsHandler();
                zAudioEventHandler.OnEnergyLevelChange += OnEnergyLevelChange;
                ZContext.AudioControls.AddStatusListener(zAudioEventHandler);
                // Initialize Account
                ZAccount = ZContext.AccountProvider.CreateUserAccount();
                ZAccount.AccountName = this.RegistrationUser;
                ZDK_NET.AccountConfig zConfig = ZContext.AccountProvider.CreateAccountConfiguration();
                zConfig.UserName = this.RegistrationUser;
                // A null password is not assigned, so the configuration keeps whatever default the
                // SDK gives it.
                if (RegistrationPassword != null)
                {
                    zConfig.Password = this.RegistrationPassword;
                }
                zConfig.Type = ZDK_NET.ProtocolType.SIP;
                zConfig.SIP = ZContext.AccountProvider.CreateSIPConfiguration();
                zConfig.SIP.RTCPFeedback = ZDK_NET.RTCPFeedbackType.None;
                zConfig.SIP.EnablePreconditions = true;
                zConfig.SIP.Transport = ZDK_NET.TransportType.UDP;
                zConfig.SIP.Domain = this.RegistrationDomain;
                zConfig.SIP.EnableVideoFMTP = false;
                zConfig.SIP.EnablePrivacy = false;
                zConfig.SIP.HeaderDump = true;
                // The STUN configuration is created only when StunEnabled is set. Port and refresh
                // are applied only when positive, so zero or negative values keep the SDK
                // defaults.
                if (this.StunEnabled)
                {
                    zConfig.SIP.Stun = ZContext.AccountProvider.CreateStunConfiguration();
                    zConfig.SIP.Stun.AllowOnPrivateAddress = this.StunAllowOnPrivateAddress;
                    zConfig.SIP.Stun.AllowWithPrivateSipServer = this.StunAllowWithPrivateSipServer;
                    zConfig.SIP.Stun.STUNEnabled = true;
                    zConfig.SIP.Stun.STUNServer = this.StunServer;
                    if (this.StunPort > 0)
                    {
                        zConfig.SIP.Stun.STUNPort = this.StunPort;
                    }
                    if (this.StunRefresh > 0)
                    {
                        zConfig.SIP.Stun.STUNRefresh = this.StunRefresh;
                    }
                }
                List<AudioVideoCodecs> allowedCodecs = new List<AudioVideoCodecs>();
                foreach (string codec in m_AllowedCodecs.Split(new string[] { ";", ",", "|" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    AudioVideoCodecs zCodec;
                    if (Enum.TryParse(codec, out zCodec)) { allowedCodecs.Add(zCodec); }
                }
                // If no entry parses, an empty list is assigned.
                ZAccount.MediaCodecs = allowedCodecs;

                ZDK_NET.AccountEventsHandler zAccountEventHandler = new ZDK_NET.AccountEventsHandler();
                zAccountEventHandler.OnAccountStatusChanged += OnZAccountStatusChanged;
                zAccountEventHandler.OnAccountExtendedError += OnZAccountExtendedError;
                zAccountEventHandler.OnAccountRetryingRegistration += OnZAccountRetryingRegistration;
                zAccountEventHandler.OnAccountIncomingCall += OnZAccountIncomingCall;
                zAccountEventHandler.OnStunNetworkDiscovered += OnZStunNetworkDiscovered;

                // The listener is attached before the configuration is applied and the user is
                // created, so the first status changes from registration reach
                // OnZAccountStatusChanged.
                ZAccount.SetStatusEventListener(zAccountEventHandler);
                ZAccount.Configuration = zConfig;
                // RegisterAccount runs only when CreateUser succeeds. On failure no status events
                // arrive, and RegisterState stays as it was.
                if (ZAccount.CreateUser().Code == ZDK_NET.ResultCode.Success)
                {
                    ZAccount.RegisterAccount();
                }

                // Runs whenever the context started, even if account creation failed, because the
                // audio settings depend only on the context.
                LoadSettingsFromStorage();
                return;
            }
            // A failed start is only traced. RegisterState, HealthDetails and State are left
            // unchanged.
            Trace.WriteLine("Start context failed: " + zContextResult.Code.ToString() + ", " + zContextResult.Text, "ZdkControl");
        }

        private static void OnZContextSecureCertError(ZDK_NET.Context context, SecureCertData secureCert)
        {
            Trace.WriteLine("Certificate error", "ZdkControl");
        }

        /// <summary>
        /// On success ContextThread starts on a new thread, just as Init does for an already
        /// activated SDK. On failure RegisterState is set first, which writes "Not registered" into
        /// HealthDetails, and the activation reason then overwrites it; reversing these two steps
        /// would hide the reason. The whole formatted text, reason included, is what gets passed to
        /// Translate.
        /// </summary>
        private void OnZContextActivationCompleted(ZDK_NET.Context context, ActivationResult activationResult)
        {
            Trace.WriteLine("Activation completed", "ZdkControl");
            if (activationResult.Status == ActivationStatus.Success)
            {
                new System.Threading.Thread(ContextThread).Start();
            }
            else
            {
                Trace.WriteLine("Activation failed: " + activationResult.Status.ToString() + ", " + activationResult.Reason, "ZdkControl");
                RegisterState = RegisterState.NotRegistered;
                HealthDetails = Translate(String.Format("Activation failed: {0}", activationResult.Reason));
            }
        }

        private void OnZStunNetworkDiscovered(Account account, NetworkType networkType)
        {
            Trace.WriteLine("STUN discovered", "ZdkControl");
        }

        /// <summary>
        /// Each incoming call gets a fresh feedback object, replacing the previous call's object,
        /// so averages never carry over between calls.
        /// </summary>
        private void OnZAccountIncomingCall(ZDK_NET.Account account, ZDK_NET.Call call)
        {
            Trace.WriteLine(String.Format("Incoming call from {0}", call.CalleeNumber), "ZdkControl");
            // 20130711 -- Added network quality feedback object
            NewtworkQualityFeedback = new ZdkNetworkQualityFeedback();

            ZDK_NET.CallEventsHandler zCallEventsHandler = new ZDK_NET.CallEventsHandler();
            zCallEventsHandler.OnCallSipHeaderFields += OnCallSipHeaderFields;
            zCallEventsHandler.OnCallExtendedError += OnCallExtendedError;
            zCallEventsHandler.OnCallNetworkQualityLevel += zzOnCallNetworkQualityLevel;
            zCallEventsHandler.OnCallNetworkStatistics += OnCallNetworkStatistics;
            zCallEventsHandler.OnCallStatusChanged += OnCallStatusChanged;
            // The handler is called by hand with the call's current status before the listener is
            // attached, so State already reflects the offer (for example Ringing) without waiting
            // for a change event.
            OnCallStatusChanged(call, call.Status);

            call.SetCallStatusListener(zCallEventsHandler);
            call.Ringing();
            // CallOffered fires only after Ringing has been sent on the call.
            if (CallOffered != null) { CallOffered(); }
        }
        private void OnZAccountRetryingRegistration(ZDK_NET.Account account, int isRetrying, int inSeconds)
        {
            Trace.WriteLine("Retrying registration", "ZdkControl");
        }
        private void OnZAccountExtendedError(ZDK_NET.Account account, ExtendedError error)
        {
            Trace.WriteLine(String.Format("Error {0}", error.Message), "ZdkControl");
        }
        /// <summary>
        /// Statuses not listed leave RegisterState as it was, but they are still traced.
        /// </summary>
        private void OnZAccountStatusChanged(ZDK_NET.Account account, AccountStatus status, int statusCode)
        {
            switch (status)
            {
                case AccountStatus.Disabled: RegisterState = RegisterState.NotRegistered; break;
                case AccountStatus.Error: RegisterState = RegisterState.Failure; break;
                case AccountStatus.Registered: RegisterState = RegisterState.Registered; break;
                case AccountStatus.Registering: RegisterState = RegisterState.Registering; break;
                case AccountStatus.Unregistered: RegisterState = RegisterState.UnRegistered; break;
                case AccountStatus.Unregistering: RegisterState = RegisterState.Unregistering; break;
            }
            Trace.WriteLine("Status changed: " + status.ToString(), "ZdkControl");
        }

        /// <summary>
        /// Auto-answers when the Call-Info header's first value contains "answer-after=0" and the
        /// call is still Ringing or Offered. The header name match is exact and case-sensitive, and
        /// values after the first are not checked.
        /// </summary>
        private void OnCallSipHeaderFields(ZDK_NET.Call call, List<ZDK_NET.HeaderField> headerFields)
        {
            Trace.WriteLine("Sip headers fields: " + String.Join("|", headerFields.Select(a => a.Name + ":" + String.Join(",", a.Values))), "ZdkControl");
            HeaderField zHeaderField = headerFields.FirstOrDefault(a => a.Name == "Call-Info");
            if (zHeaderField != null) { if (zHeaderField.Values[0].Contains("answer-after=0")) { if (call.Status.LineStatus == CallLineStatus.Ringing || call.Status.LineStatus == CallLineStatus.Offered) { call.AcceptCall(); } } }
        }
        private void OnCallExtendedError(ZDK_NET.Call call, ZDK_NET.ExtendedError error)
        {
            Trace.WriteLine(String.Format("Call extended error {0}", error.Message), "ZdkControl");
        }
        /// <summary>
        /// Each quality-level event closes an averaging window. HealthDetails is built from the
        /// averages collected since the last Reset, the new level is recorded, a final report
        /// (Intermediate false) is published, and then the collected values are reset. Levels not
        /// listed in the switch stay Unknown.
        /// </summary>
        private void zzOnCallNetworkQualityLevel(ZDK_NET.Call call, int callChannel, ZDK_NET.NetworkQualityLevel qLevel)
        {
            Belnolia.Client.Softphone.NetworkQualityLevel qualityLevel = Belnolia.Client.Softphone.NetworkQualityLevel.Unknown;
            switch (qLevel)
            {
                case ZDK_NET.NetworkQualityLevel.Average: qualityLevel = Belnolia.Client.Softphone.NetworkQualityLevel.Average; break;
                case ZDK_NET.NetworkQualityLevel.None: qualityLevel = Belnolia.Client.Softphone.NetworkQualityLevel.None; break;
                case ZDK_NET.NetworkQualityLevel.Poor: qualityLevel = Belnolia.Client.Softphone.NetworkQualityLevel.Average; break;
                case ZDK_NET.NetworkQualityLevel.VeryGood: qualityLevel = Belnolia.Client.Softphone.NetworkQualityLevel.VeryGood; break;
                case ZDK_NET.NetworkQualityLevel.VeryPoor: qualityLevel = Belnolia.Client.Softphone.NetworkQualityLevel.VeryPoor; break;
                case ZDK_NET.NetworkQualityLevel.Worst: qualityLevel = Belnolia.Client.Softphone.NetworkQualityLevel.Worst; break;
            }
            Trace.WriteLineIf(m_TraceSwitch.TraceVerbose, String.Format("Call network quality level {0} {1}", callChannel, qualityLevel), "ZdkControl");
            // 20130711 -- Added network quality feedback object
            if (m_ZdkNetworkQualityFeedback != null)
            {
                HealthDetails = Translate(String.Format("Quality level {0} (Avg input: {1}b/s, Avg output: {2}b/s, Avg Jitter: {3}ms, Avg Losses: {4}‰, Max Jitter: {5}ms, Max Losses: {6}‰)", Translate(qualityLevel.ToString()), m_ZdkNetworkQualityFeedback.AvgInputBitRate, m_ZdkNetworkQualityFeedback.AvgOutputBitRate, m_ZdkNetworkQualityFeedback.AvgJitter, m_ZdkNetworkQualityFeedback.AvgLoss, m_ZdkNetworkQualityFeedback.MaxJitter, m_ZdkNetworkQualityFeedback.MaxLoss));
                m_ZdkNetworkQualityFeedback.UpdateQualityLevel(qualityLevel);
                // Locking the feedback object while setting Intermediate and raising the event
                // lets subscribers that lock the same object read a consistent snapshot.
                if (NetworkQualityFeedbackChanged != null) { lock (m_ZdkNetworkQualityFeedback) { m_ZdkNetworkQualityFeedback.Intermediate = false; NetworkQualityFeedbackChanged(m_ZdkNetworkQualityFeedback); } }
                m_ZdkNetworkQualityFeedback.Reset();
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue so the first statistics event of the process always
        /// publishes.
        /// </summary>
        private DateTime m_LastNetworkFeedback = DateTime.MinValue;
        /// <summary>
        /// Adds each sample to the feedback averages and refreshes the health text without raising
        /// PropertyChanged. It publishes an intermediate report only when more than five seconds
        /// have passed since the last one: with samples at 0 s, 3 s and 6 s, reports go out at 0 s
        /// and 6 s, because 6 − 0 = 6 is greater than 5.
        /// </summary>
        private void OnCallNetworkStatistics(ZDK_NET.Call call, NetworkStatistics networkStatistics)
        {
            Trace.WriteLineIf(m_TraceSwitch.TraceVerbose, String.Format("Call network stats I:{0}b/s  O:{1}b/s Jitter:{2} LOS:{3}", networkStatistics.CurrentInputBitrate, networkStatistics.CurrentOutputBitrate, 0, networkStatistics.CurrentInputLossPermil), "ZdkControl");
            // 20130711 -- Added network quality feedback object
            if (m_ZdkNetworkQualityFeedback != null)
            {
                m_ZdkNetworkQualityFeedback.UpdateDetails(networkStatistics.CurrentInputBitrate, networkStatistics.CurrentOutputBitrate, 0, networkStatistics.CurrentInputLossPermil);
                m_HealthDetails = Translate(String.Format("Quality level {0} (Avg input: {1}b/s, Avg output: {2}b/s, Avg Jitter: {3}ms, Avg Losses: {4}‰, Max Jitter: {5}, Max Losses: {6}‰)", m_ZdkNetworkQualityFeedback.QualityLevel, m_ZdkNetworkQualityFeedback.AvgInputBitRate, m_ZdkNetworkQualityFeedback.AvgOutputBitRate, m_ZdkNetworkQualityFeedback.AvgJitter, m_ZdkNetworkQualityFeedback.AvgLoss, m_ZdkNetworkQualityFeedback.MaxJitter, m_ZdkNetworkQualityFeedback.MaxLoss));
                if (NetworkQualityFeedbackChanged != null)
                {
                    DateTime time = DateTime.Now;
                    if (time.Subtract(m_LastNetworkFeedback).TotalSeconds > 5)
                    {
                        m_LastNetworkFeedback = time;
                        lock (m_ZdkNetworkQualityFeedback) { m_ZdkNetworkQualityFeedback.Intermediate = true; NetworkQualityFeedbackChanged(m_ZdkNetworkQualityFeedback); }
                    }
                }
            }
        }

        /// <summary>
        /// A call ending (Finished, Released or UserBusy) publishes a final quality report, returns
        /// State to Up and clears Muted. The feedback object stays assigned afterwards until the
        /// next incoming call replaces it. Offered maps to Held, and unlisted statuses change
        /// nothing.
        /// </summary>
        private void OnCallStatusChanged(ZDK_NET.Call call, CallStatus status)
        {
            Trace.WriteLineIf(m_TraceSwitch.TraceInfo, String.Format("Call status {0}", status.LineStatus), "ZdkControl");
            switch (status.LineStatus)
            {
                case CallLineStatus.Connected: State = State.OnCall; break;
                case CallLineStatus.Ringing: State = State.Ringing; break;
                case CallLineStatus.Finished:
                case CallLineStatus.Released:
                case CallLineStatus.UserBusy:
                    // 20130711 -- Added network quality feedback object
                    if (m_ZdkNetworkQualityFeedback != null) {
                        HealthDetails = Translate(String.Format("Quality level {0} (Avg input: {1}b/s, Avg output: {2}b/s, Avg Jitter: {3}ms, Avg Losses: {4}‰, Max Jitter: {5}ms, Max Losses: {6}‰)", Translate(m_ZdkNetworkQualityFeedback.QualityLevel.ToString()), m_ZdkNetworkQualityFeedback.AvgInputBitRate, m_ZdkNetworkQualityFeedback.AvgOutputBitRate, m_ZdkNetworkQualityFeedback.AvgJitter, m_ZdkNetworkQualityFeedback.AvgLoss, m_ZdkNetworkQualityFeedback.MaxJitter, m_ZdkNetworkQualityFeedback.MaxLoss));
                        // Feeds the last known level back in before the final report, in the same
                        // sequence the quality-level handler uses with a fresh level.
                        m_ZdkNetworkQualityFeedback.UpdateQualityLevel(m_ZdkNetworkQualityFeedback.QualityLevel);
                        if (NetworkQualityFeedbackChanged != null) { lock (m_ZdkNetworkQualityFeedback) { m_ZdkNetworkQualityFeedback.Intermediate = false; NetworkQualityFeedbackChanged(m_ZdkNetworkQualityFeedback); } }
                        m_ZdkNetworkQualityFeedback.Reset();
                    }
                    State = State.Up;
                    // Setting Muted goes through the first active call, with errors swallowed, and
                    // always raises PropertyChanged.
                    Muted = false; break;
                case CallLineStatus.Offered: State = State.Held; break;
                case CallLineStatus.Disrupted: State = State.Disrupted; break;
                default: break;
            }
        }

        /// <summary>
        /// Stores both levels and notifies them separately, so a binding reading them in between
        /// may see a new input level paired with the old output level. This trace line is written
        /// whatever the switch level.
        /// </summary>
        private void OnEnergyLevelChange(double inlevel, double outlevel)
        {
            m_InputEnergyLevel = inlevel;
            m_OutputEnergyLevel = outlevel;
            Trace.WriteLine(String.Format("{0} {1}", inlevel, outlevel));
            FirePropertyChanged("InputEnergyLevel");
            FirePropertyChanged("OutputEnergyLevel");
        }

        /// <summary>
        /// Each step has its own try block, so a failure in one step does not stop the rest. The
        /// order is hang up all calls, unregister if registered or registering, dispose the
        /// account, detach the activation handlers, and finally stop the shared context, which
        /// affects every instance.
        /// </summary>
        public void Dispose()
        {
            Trace.WriteLine("Disposing...", "ZdkControl");

            // reject all calls
            if (this.ZAccount != null)
            {
                try
                {
                    ActiveCallCollection activeCalls = this.ZAccount.GetActiveCalls();
                    foreach (Call call in activeCalls)
                    {
                        call.HangUp();
                    }
                }
                catch { }

                try
                {
                    // unregister
                    ZDK_NET.AccountStatus status = this.ZAccount.RegistrationStatus;
                    if (status == AccountStatus.Registered || status == AccountStatus.Registering)
                    {
                        this.ZAccount.UnRegister();
                    }
                }
                catch { }

                // kill account
                try
                {
                    this.ZAccount.Dispose();
                }
                catch { }
            }

            // remove activation eventhandlers
            if (ZCtxEventHandler != null)
            {
                ZCtxEventHandler.OnContextActivationCompleted -= this.OnZContextActivationCompleted;
                ZCtxEventHandler.OnContextSecureCertStatus -= OnZContextSecureCertError;
            }

            // context
            if (ZContext != null)
            {
                // remove context eventhandlers
                try
                {
                    // Replaces the listener with an empty handler so that no further context
                    // callbacks reach this instance.
                    ZContext.SetStatusListener(new ZDK_NET.ContextEventsHandler());
                }
                catch { }
                try
                {
                    // stop context
                    if (ZContext.ContextRunning)
                    {
                        ZContext.StopContext();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Needs a running WPF Application with a MainWindow as the dialog's owner, so it belongs
        /// on the UI thread. The dialog is given the live AudioControls, and its edits apply at
        /// once, which is why the settings are backed up before the dialog is shown.
        /// </summary>
        public void ShowConfigurationDialog()
        {
            ConfigurationDialog zCfgDialog = new ConfigurationDialog();
            zCfgDialog.AudioEndpointControl = ZContext.AudioControls;
            // 20130711 -- Added min input/output levels to the configuration panel
            zCfgDialog.MinOutputLevel = m_MinOutputLevel;
            zCfgDialog.MinInputLevel = m_MinInputLevel;

            zCfgDialog.Owner = Application.Current.MainWindow;
            List<Tuple<string, string>> OutputDevices = new List<Tuple<string, string>>();
            List<Tuple<string, string>> InputDevices = new List<Tuple<string, string>>();

            foreach (AudioDevice device in ZContext.AudioControls.AudioDevices)
            {
                // Devices of type Both or Virtual appear in both lists. Each tuple uses the device
                // name for both of its items.
                if (device.Type == AudioDeviceType.Output || device.Type == AudioDeviceType.Both || device.Type == AudioDeviceType.Virtual) { OutputDevices.Add(new Tuple<string, string>(device.Name, device.Name)); }
                if (device.Type == AudioDeviceType.Input || device.Type == AudioDeviceType.Both || device.Type == AudioDeviceType.Virtual) { InputDevices.Add(new Tuple<string, string>(device.Name, device.Name)); }
            }
            zCfgDialog.OutputDevices = OutputDevices;
            zCfgDialog.InputDevices = InputDevices;
            BackupSettings();
            // OK saves the current live settings to the registry. Cancel, or a null result (which
            // GetValueOrDefault treats as false), restores the backed-up values.
            if (zCfgDialog.ShowDialog().GetValueOrDefault()) { SaveSettingsInStorage(); } else { RevertSettings(); }
        }

        #region Audio/Video configuration
        /// <summary>
        /// Holds the audio state captured before the dialog opens so that RevertSettings can
        /// restore it.
        /// </summary>
        private string m_BackupOutputDeviceName;
        private double m_BackupOutputLevel;
        private string m_BackupInputDeviceName;
        private double m_BackupInputLevel;
        private AutomaticGainControlType m_BackupAutomaticGainMode;
        private ZDK_NET.EchoCancellationType m_BackupEchoCancellation;
        private float m_BackupAutomaticGainGain;

        /// <summary>
        /// The device names are read inside try blocks; if a read fails, the field keeps its value
        /// from the previous backup, or null the first time. The other reads are unguarded, so an
        /// exception from them leaves ShowConfigurationDialog.
        /// </summary>
        private void BackupSettings()
        {
            try { m_BackupOutputDeviceName = ZContext.AudioControls.GetCurrentOutputDevice().Name; }
            catch { }
            try { m_BackupInputDeviceName = ZContext.AudioControls.GetCurrentInputDevice().Name; }
            catch { }
            m_BackupOutputLevel = ZContext.AudioControls.OutputLevel;
            m_BackupInputLevel = ZContext.AudioControls.MicLevel;
            m_BackupAutomaticGainMode = ZContext.AudioControls.GetAutomaticGainControlMode();
            m_BackupAutomaticGainGain = ZContext.AudioControls.GetAutomaticGainControlGain();
            m_BackupEchoCancellation = ZContext.AudioControls.EchoCancellation;
        }
        /// <summary>
        /// Devices are restored by name, and a missing device only skips that step. Levels, gain
        /// mode and echo cancellation are restored without guards.
        /// </summary>
        private void RevertSettings()
        {
            try { ZContext.AudioControls.SetCurrentOutputDevice(ZContext.AudioControls.GetDeviceByName(m_BackupOutputDeviceName)); }
            catch { }
            try { ZContext.AudioControls.SetCurrentInputDevice(ZContext.AudioControls.GetDeviceByName(m_BackupInputDeviceName)); }
            catch { }
            ZContext.AudioControls.OutputLevel = m_BackupOutputLevel;
            ZContext.AudioControls.MicLevel = m_BackupInputLevel;
            ZContext.AudioControls.SetAutomaticGainControlMode(m_BackupAutomaticGainMode, m_BackupAutomaticGainGain);
            ZContext.AudioControls.EchoCancellation = m_BackupEchoCancellation;
        }

        /// <summary>
        /// Reads per-user values from the HKCU key. A missing key changes nothing, and each missing
        /// value falls back to the current setting, so only stored values take effect. Any
        /// exception, such as a value stored with an unexpected type, is traced and skips the
        /// remaining steps.
        /// </summary>
        private void LoadSettingsFromStorage()
        {
            try
            {
                string sBASEKEY = "Software\\Belnolia\\BelnoliaClient\\Softphone";
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sBASEKEY, false);
                if (rk != null)
                {
                    // wait for the audio controls to be available
                    for (int i = 0; i < 10 && ZContext.AudioControls.GetCurrentInputDevice() == null; i++)
                    {
                        Trace.WriteLine("Giving some time for audiocontrols to be ready", "TaltaNo");
                        System.Threading.Thread.Sleep(200);
                    }

                    ZDK_NET.AudioDevice device = null;
                    // If there is still no current input device, reading .Name throws inside the
                    // try, device stays null and the input device is left as it is, even when a
                    // name is stored.
                    try { device = ZContext.AudioControls.GetDeviceByName((string)(rk.GetValue("InputDevice", ZContext.AudioControls.GetCurrentInputDevice().Name))); }
                    catch { }
                    if (device != null) { ZContext.AudioControls.SetCurrentInputDevice(device); }
                    device = null;
                    try { device = ZContext.AudioControls.GetDeviceByName((string)(rk.GetValue("OutputDevice", ZContext.AudioControls.GetCurrentOutputDevice().Name))); }
                    catch { }
                    if (device != null) { ZContext.AudioControls.SetCurrentOutputDevice(device); }
                    // Levels are stored as invariant-culture strings, so a stored "0.75" parses
                    // the same way under any locale setting.
                    ZContext.AudioControls.OutputLevel = Convert.ToDouble((string)(rk.GetValue("OutputLevel", Convert.ToString(ZContext.AudioControls.OutputLevel, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
                    ZContext.AudioControls.MicLevel = Convert.ToDouble((string)(rk.GetValue("MicLevel", Convert.ToString(ZContext.AudioControls.MicLevel, CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture);
                    // The gain mode is stored as a DWORD and cast back to the enum, while the
                    // fixed gain is stored as an invariant string; both are applied together in
                    // one call.
                    ZContext.AudioControls.SetAutomaticGainControlMode((AutomaticGainControlType)(rk.GetValue("AutomaticGainControlType", (int)ZContext.AudioControls.GetAutomaticGainControlMode())), (float)Convert.ToDouble((string)(rk.GetValue("AdditionalFixedGain", Convert.ToString(ZContext.AudioControls.GetAutomaticGainControlGain(), CultureInfo.InvariantCulture))), CultureInfo.InvariantCulture));
                    ZContext.AudioControls.EchoCancellation = (EchoCancellationType)(rk.GetValue("EchoCancellation", (int)ZContext.AudioControls.EchoCancellation));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString(), "ZdkControl");
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it. The value names, kinds and culture used here
        /// must match what LoadSettingsFromStorage reads. An exception, for example when no current
        /// device exists, is traced and leaves the remaining values unwritten.
        /// </summary>
        private void SaveSettingsInStorage()
        {
            try
            {
                string sBASEKEY = "Software\\Belnolia\\BelnoliaClient\\Softphone";
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sBASEKEY);
                if (rk != null)
                {
                    rk.SetValue("OutputDevice", Convert.ToString(ZContext.AudioControls.GetCurrentOutputDevice().Name), Microsoft.Win32.RegistryValueKind.String);
                    rk.SetValue("InputDevice", Convert.ToString(ZContext.AudioControls.GetCurrentInputDevice().Name), Microsoft.Win32.RegistryValueKind.String);
                    rk.SetValue("OutputLevel", Convert.ToString(ZContext.AudioControls.OutputLevel, CultureInfo.InvariantCulture), Microsoft.Win32.RegistryValueKind.String);
                    rk.SetValue("MicLevel", Convert.ToString(ZContext.AudioControls.MicLevel, CultureInfo.InvariantCulture), Microsoft.Win32.RegistryValueKind.String);
                    rk.SetValue("AutomaticGainControlType", (int)ZContext.AudioControls.GetAutomaticGainControlMode(), Microsoft.Win32.RegistryValueKind.DWord);
                    rk.SetValue("AdditionalFixedGain", Convert.ToString(ZContext.AudioControls.GetAutomaticGainControlGain(), CultureInfo.InvariantCulture), Microsoft.Win32.RegistryValueKind.String);
                    rk.SetValue("EchoCancellation", (int)ZContext.AudioControls.EchoCancellation, Microsoft.Win32.RegistryValueKind.DWord);
                    rk.Close();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString(), "ZdkControl");
            }
        }

        #endregion

        /// <summary>
        /// Acts on the first active call only. It returns false when there is no account or call,
        /// when an exception occurs, or when AcceptCall does not report success.
        /// </summary>
        public bool Answer()
        {
            Trace.WriteLine("Answer call", "ZdkControl");
            try { return ZAccount.GetActiveCalls().First().AcceptCall().Code == ResultCode.Success; }
            catch { return false; }
        }
        /// <summary>
        /// Ends only the first active call, and returns false in the same cases as Answer.
        /// </summary>
        public bool Hangup()
        {
            Trace.WriteLine("Hangup call", "ZdkControl");
            try { return ZAccount.GetActiveCalls().First().HangUp().Code == ResultCode.Success; }
            catch { return false; }
        }
    }
}
