/*
 * Owns the single Photon UDP client connection and routes its traffic through static handler
 * tables. Start registers the custom serialized types and creates the peer, and Update pumps the
 * peer each frame and copies its traffic statistics into inspector fields. Incoming events go to
 * listeners keyed by EventCode, and entity events are dispatched again by the sub-code at
 * parameter key 255. Responses go to listeners keyed by OperationCode before typed factory
 * handlers run. The static send helpers pack positional arguments into keys 1..n and only send
 * when the last reported status is Connect. The HTTP coroutines send JSON posts or GET requests to
 * the settings' API server and show any errors as on-screen messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Components.Events;
using Components.IPL.Scripts;
using Doozy.Engine;
using Doozy.Engine.UI;
using ExitGames.Client.Photon;
using MongoDB.Bson;
using Newtonsoft.Json;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.Networking;

using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;


public class NetworkFactory : MonoBehaviour, IPhotonPeerListener
{
    public static NetworkFactory Instance;
    /// <summary>
    /// Maps raw event codes to factories for typed event components. OnEvent builds one component
    /// per matching event, fills it from the parameters and invokes it. Here only GoldUpdated is
    /// mapped, and it produces CurrencyUpdated.
    /// </summary>
    private static readonly Dictionary<byte, System.Func<EventComponent>> eventDic = new Dictionary<byte, System.Func<EventComponent>> { { (byte)EventCode.GoldUpdated, () => new CurrencyUpdated() } };

    public delegate void ResponseDelegate(OperationResponse response);

    public delegate void EventDelegate(EventData response);

    /// <summary>
    /// The handler tables are static, so every registration shares one table per code. A code's
    /// list is created on its first Add and stays in the table even after it becomes empty.
    /// </summary>
    private static readonly Dictionary<OperationCode, List<ResponseDelegate>> OperationHandlers = new Dictionary<OperationCode, List<ResponseDelegate>>();
    private static readonly Dictionary<EventCode, List<EventDelegate>> EventHandlers = new Dictionary<EventCode, List<EventDelegate>>();
    /// <summary>
    /// Listeners for entity sub-events. OnSubEvent dispatches to them using the code read at
    /// parameter key 255.
    /// </summary>
    private static readonly Dictionary<SubEventCode, List<EventDelegate>> SubEventHandlers = new Dictionary<SubEventCode, List<EventDelegate>>();

    /// <summary>
    /// Created in Start, so it is still null between Awake and the first Start. Connect,
    /// Disconnect, Update and every send dereference it.
    /// </summary>
    private PhotonPeer peer;

    /// <summary>
    /// Inspector mirrors of the peer's traffic statistics, refreshed each frame by Update.
    /// </summary>
    public int ReliableCommandCountIn = 0;
    public int UnreliableCommandCountIn = 0;
    public int ReliableCommandCountOut = 0;
    public int UnreliableCommandCountOut = 0;
    public int ReliableEvent = 0;
    public int UnreliableEvent = 0;
    public int QueuedIncomingCommands = 0;
    public int QueuedOutgoingCommands = 0;
    public bool TrafficStatsEnabled = false;
    public int WarningSize;
    public int CommandBufferSize;
    public int CommandLogSize;
    public int TimePingInterval;
    /// <summary>
    /// Static so other code can read the latest round-trip time without going through the instance.
    /// </summary>
    public static int RoundTripTime = 0;
    public int ControlCommandCount;
    public int DisconnectTimeout;

    [TextArea(10, 20)]
    public string NetworkStats;

    /// <summary>
    /// The last status reported to OnStatusChanged. The static send helpers compare it with Connect
    /// before sending. Until the first callback it holds the enum's default value.
    /// </summary>
    public static StatusCode StatusCode;
    /// <summary>
    /// Bindable copy of the status. Start registers it as the "NetworkView" binding source.
    /// </summary>
    public NetworkViewModel NetworkView;
    /// <summary>
    /// Set when a connection attempt begins and cleared on the next status change that gets past
    /// the early return in OnStatusChanged.
    /// </summary>
    private bool isConnecting = false;
    /// <summary>
    /// Stored by Connect so that ReConnect can reuse the last address.
    /// </summary>
    private string _serverUrl;

    /// <summary>
    /// Debug counters. The SendSubEvent_ and CheckReliableQueue_ pairs are read from keys 1–4 of
    /// the Mmo_调试信息 sub-event, while 实例添加数 and 实例删除数 are counted locally in OnEvent.
    /// </summary>
    public int SendSubEvent_实例添加数;
    public int CheckReliableQueue_实例添加数;
    public int 实例添加数;
    public int Real实例添加数;
    public int SendSubEvent_实例删除数;
    public int CheckReliableQueue_实例删除数;
    public int 实例删除数;
    public int Real实例删除数;

    /// <summary>
    /// UI binding source. Both setters go through SetProperty, so bound views update whenever the
    /// status changes.
    /// </summary>
    public class NetworkViewModel : BindableObject
    {
        private StatusCode statusCode;
        private string statusString;

        public StatusCode StatusCode
        {
            get => statusCode;
            set => SetProperty(ref statusCode, value);
        }

        public string StatusString
        {
            get => statusString;
            set => SetProperty(ref statusString, value);
        }
    }

    /// <summary>
    /// Keeps the first instance across scene loads and destroys any later copy. The view model is
    /// created here so it already exists when Start registers it as a binding source.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            NetworkView = new NetworkViewModel();
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Types must be registered before the peer serializes or deserializes any of them, which is
    /// why registration runs before the peer is created. Entity and database events are routed to
    /// OnSubEvent and OnDbEvent through the same listener table as any other event.
    /// </summary>
    void Start()
    {
        registerTypes();
        BindingHelper.AddSource("NetworkView", NetworkView);

        peer = new PhotonPeer(this, ExitGames.Client.Photon.ConnectionProtocol.Udp);
        peer.ChannelCount = 200;
        peer.TrafficStatsEnabled = true;


        AddEventListener(EventCode.EntityEvent, OnSubEvent);
        AddEventListener(EventCode.DbEvent, OnDbEvent);
    }

    /// <summary>
    /// Removal uses the same method-and-target match as registration. Sub-event listeners are
    /// removed separately, in OnDisable.
    /// </summary>
    void OnDestroy()
    {
        RemoveEventListener(EventCode.EntityEvent, OnSubEvent);
        RemoveEventListener(EventCode.DbEvent, OnDbEvent);
    }

    /// <summary>
    /// Sends an InvokeActivityMenu operation event with activityId at key 1 and code at key 2,
    /// beside the event code at key 255.
    /// </summary>
    public static void InvokeActivityMenu(byte activityId, byte code)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.InvokeActivityMenu, activityId, code);
    }

    /// <summary>
    /// Entity events carry their sub-code at key 255. If that key can't be read, the event reaches
    /// no sub-event listener.
    /// </summary>
    private void OnSubEvent(EventData eventData)
    {
        if (GameUtils.TryReadDic(eventData.Parameters, 255, out SubEventCode code))
        {
            SendEntityEventMessage(code, eventData);
        }
    }

    /// <summary>
    /// Reads the table type at key 0, the operation at key 1 and an optional payload at key 2, then
    /// passes them to DBManager. The read results are not checked, so DBManager is called even when
    /// a key is missing.
    /// </summary>
    private void OnDbEvent(EventData eventData)
    {
        GameUtils.TryReadDic(eventData.Parameters, 0, out TableTypeCode tableTypeCode);
        GameUtils.TryReadDic(eventData.Parameters, 1, out TableOperationCode tableOperationCode);
        Debug.LogFormat("on db event : {0},{1}", tableTypeCode, tableOperationCode);
        eventData.Parameters.TryGetValue(2, out object userData);
        DBManager.TableOperation(tableTypeCode, tableOperationCode, userData);
    }

    // Update is called once per frame
    void Update()
    {
        // Service sends queued outgoing commands and dispatches received ones. OnEvent,
        // OnOperationResponse and OnStatusChanged therefore run on the main thread inside this
        // call.
        peer.Service();

        if (peer != null)
        {
            ReliableCommandCountIn = peer.TrafficStatsIncoming.ReliableCommandCount;
            UnreliableCommandCountIn = peer.TrafficStatsIncoming.UnreliableCommandCount;
            ReliableCommandCountOut = peer.TrafficStatsOutgoing.ReliableCommandCount;
            UnreliableCommandCountOut = peer.TrafficStatsOutgoing.UnreliableCommandCount;

            TrafficStatsEnabled = peer.TrafficStatsEnabled;

            WarningSize = peer.WarningSize;
            CommandBufferSize = peer.CommandBufferSize;
            CommandLogSize = peer.CommandLogSize;
            TimePingInterval = peer.TimePingInterval;

            QueuedOutgoingCommands = peer.QueuedOutgoingCommands;
            RoundTripTime = peer.RoundTripTime;
            ControlCommandCount = peer.TrafficStatsIncoming.ControlCommandCount;
            DisconnectTimeout = peer.DisconnectTimeout;
            // Full statistics text for the inspector text area, rebuilt every frame.
            NetworkStats = peer.VitalStatsToString(true);
            QueuedOutgoingCommands = peer.QueuedOutgoingCommands;
        }
    }

 
    
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means the debug counters are only updated
    /// while the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.Mmo_调试信息, this.OnMmo_调试信息);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.Mmo_调试信息, this.OnMmo_调试信息);
    }

    /// <summary>
    /// Packs the data positionally into keys 1..n and sends it reliably on channel 0. For example,
    /// SendOperation(code, a, b) sends {1:a, 2:b}. Without an instance it does nothing. When the
    /// status isn't Connect it only logs, so calls made while connecting are dropped, not queued.
    /// </summary>
    public static void SendOperation(OperationCode code, params object[] data)
    {
        if (Instance == null)
        {
            return;
        }

        if (StatusCode != StatusCode.Connect)
        {
            Debug.LogFormat("network not ready, can't send {0}", code.ToString());
            return;
        }

        Dictionary<byte, object> dic = new Dictionary<byte, object>();
        for (int i = 0; i < data.Length; i++)
        {
            byte index = (byte)(i + 1);
            dic.Add(index, data[i]);
        }

        Instance.SendOperation(code, dic, true, 0);
    }

    /// <summary>
    /// Wraps a gameplay event in OperationCode.OperationEvent, with the OperationEventCode at key
    /// 255 as a short and the arguments at keys 1..n. For example, (code, 7, 3) sends
    /// {255:(short)code, 1:7, 2:3}. Because key 255 is already taken, a 255th argument would map to
    /// 255 again and Dictionary.Add would throw.
    /// </summary>
    public static void SendOperationEvent(OperationEventCode code, params object[] data)
    {
        if (Instance == null)
        {
            return;
        }

        if (StatusCode != StatusCode.Connect)
        {
            Debug.LogFormat("network not ready, can't send {0}", code.ToString());
            return;
        }

        Dictionary<byte, object> dic = new Dictionary<byte, object>
        {
            { (byte)255, (short)code }
        };

        for (int i = 0; i < data.Length; i++)
        {
            byte index = (byte)(i + 1);
            dic.Add(index, data[i]);
        }

        Instance.SendOperation(OperationCode.OperationEvent, dic, true, 0);
    }

    /// <summary>
    /// Works like SendOperationEvent but takes a dictionary built by the caller and adds the code
    /// to it at key 255. The caller's dictionary is therefore changed, and if it already holds key
    /// 255 the Add throws. When the status check fails, the dictionary is left unchanged.
    /// </summary>
    public static void SendOperationEventByDic(OperationEventCode code, Dictionary<byte, object> dic)
    {
        if (Instance == null)
        {
            return;
        }

        if (StatusCode != StatusCode.Connect)
        {
            Debug.LogFormat("network not ready, can't send {0}", code.ToString());
            return;
        }

        dic.Add((byte)255, (short)code);

        Instance.SendOperation(OperationCode.OperationEvent, dic, true, 0);
    }

    /// <summary>
    /// Unreliable send that uses the same key packing as SendOperation. channelId picks one of the
    /// 200 channels set up in Start.
    /// </summary>
    public static void SendUnReliableOperation(OperationCode code, byte channelId, params object[] data)
    {
        if (StatusCode != StatusCode.Connect)
        {
            Debug.LogFormat("network not ready, can't send {0}", code.ToString());
            return;
        }
        Dictionary<byte, object> dic = new Dictionary<byte, object>();
        for (int i = 0; i < data.Length; i++)
        {
            byte index = (byte)(i + 1);
            dic.Add(index, data[i]);
        }

        Instance.SendOperation(code, dic, false, channelId);

    }

    /// <summary>
    /// Sends a caller-built dictionary unchanged, reliably on channel 0, without adding key 255.
    /// </summary>
    public static void SendOperation(OperationCode code, Dictionary<byte, object> dic)
    {

        if (StatusCode != StatusCode.Connect)
        {
            Debug.LogFormat("network not ready, can't send {0}", code.ToString());
            return;
        }
        Instance.SendOperation(code, dic, true, 0);
    }

    /// <summary>
    /// Every send ends here. The enum is narrowed to the byte that Photon uses as the operation
    /// code.
    /// </summary>
    void SendOperation(OperationCode operationCode, Dictionary<byte, object> parameter, bool sendReliable, byte channelId)
    {
        peer.OpCustom((byte)operationCode, parameter, sendReliable, channelId);
    }

    /// <summary>
    /// Only connects when the last status isn't Connect. The url is stored first so ReConnect can
    /// repeat it even if no attempt is made now. Inside a level, a "reconnect" UI event is raised
    /// first. "MmoDemo" is the application name passed to the server. The result arrives later
    /// through OnStatusChanged.
    /// </summary>
    public void Connect(string url)
    {
        _serverUrl = url;

        Debug.LogFormat("network status is {0}", StatusCode);
        if (StatusCode != StatusCode.Connect)
        {
            if (GameManager.IsInLevel)
            {
                GameEventMessage.SendEvent("reconnect");
            }

            isConnecting = true;
            peer.Connect(_serverUrl, "MmoDemo");
        }
    }

    /// <summary>
    /// Uses the last url given to Connect. Before any call to Connect, _serverUrl is still null.
    /// </summary>
    public void ReConnect()
    {
        Connect(_serverUrl);
    }

    public void Disconnect()
    {
        peer.Disconnect();
    }

    /// <summary>
    /// Photon's debug output is discarded.
    /// </summary>
    public void DebugReturn(DebugLevel level, string message)
    {
      
    }


    /// <summary>
    /// Copies the server-side debug counters from keys 1–4 into the inspector fields.
    /// </summary>
    private void OnMmo_调试信息(EventData response)
    {
      GameUtils.TryReadDic(response.Parameters, 1,out this.SendSubEvent_实例添加数);
      GameUtils.TryReadDic(response.Parameters, 2,out this.SendSubEvent_实例删除数);
      GameUtils.TryReadDic(response.Parameters, 3,out this.CheckReliableQueue_实例添加数);
      GameUtils.TryReadDic(response.Parameters, 4,out this.CheckReliableQueue_实例删除数);
    }
    
    
    
    
    /// <summary>
    /// Called from peer.Service. For entity events, add and remove broadcasts are counted by the
    /// sub-code at key 255 before any listener runs. Then the listeners for the event code run, and
    /// finally, if eventDic maps the code, a typed component is built and invoked.
    /// </summary>
    public void OnEvent(EventData eventData)
    {
        if(eventData.Code== (byte)EventCode.EntityEvent)
        {
            var code = (SubEventCode)eventData[255];
            if (code == SubEventCode.Entity_AddBroadcast)
            {
                实例添加数++;
            }
            else if (code == SubEventCode.Entity_RemoveBroadcast)
            {
                实例删除数++;
            }
        }
        
        SendEventMessage((EventCode)eventData.Code, eventData);
        if (eventDic.TryGetValue(eventData.Code, out var create))
        {
            var component = create();
            component.Parameters = eventData.Parameters;
            // The component receives the raw parameters and is then filled by NetworkDataContract
            // before Invoke runs.
            NetworkDataContract<EventComponent>.Deserialize(eventData.Parameters, component);
            component.Invoke();
        }
    }

    /// <summary>
    /// Listeners for the operation code run first, then the typed response from ResponseFactory if
    /// one exists. A nonzero return code is only logged, after both have run, so handlers still
    /// receive failed responses and must check ReturnCode themselves.
    /// </summary>
    public void OnOperationResponse(OperationResponse operationResponse)
    {
        SendResponseMessage((OperationCode)operationResponse.OperationCode, operationResponse);
        if (Hope.Components.Responses.ResponseFactory.TryGetResponse(operationResponse.OperationCode, operationResponse.Parameters, out var response))
        {
            response.Invoke();
        }

        if (operationResponse.ReturnCode != 0)
        {
            GameLog.Info("return code = {0},message = {1}", operationResponse.ReturnCode, operationResponse.DebugMessage);
        }
    }

    /// <summary>
    /// Raised from OnStatusChanged after the static status is updated. It is not raised for a
    /// disconnect while Level3_IPL exists and isn't ready.
    /// </summary>
    public static event System.Action<StatusCode> OnNetworkStatusChanged;

    /// <summary>
    /// Order matters: the static status is updated first, so sends made by subscribers or by
    /// OnConnected see the new value. A disconnect while Level3_IPL exists but isn't ready sends
    /// the player home and returns early, so isConnecting stays set. On Connect, 视图_网络异常 is
    /// notified only when the level is ready.
    /// </summary>
    public void OnStatusChanged(StatusCode statusCode)
    {
        StatusCode = statusCode;
        NetworkView.StatusCode = statusCode;
        NetworkView.StatusString = statusCode.ToString();

        if (Level3_IPL.Instance != null && !Level3_IPL.Instance.Ready && statusCode == StatusCode.Disconnect)
        {
            GameManager.Instance.GoHome();
            return;
        }

        OnNetworkStatusChanged?.Invoke(statusCode);

        if (statusCode == StatusCode.Connect)
        {
            GameManager.Instance.OnConnected();

            if (Level3_IPL.Instance != null && Level3_IPL.Instance.Ready)
            {
                视图_网络异常.Instance.OnConnected();
            }
        }

        isConnecting = false;

        // A disconnect by server logic also sends the player home, but only after subscribers have
        // been notified.
        if (statusCode == StatusCode.DisconnectByServerLogic)
        {
            GameManager.Instance.GoHome();
        }
    }


    /// <summary>
    /// Photon identifies each custom type only by its byte code from HopeProtocol.CustomTypeCodes.
    /// The first six types go through registType and FastSerializer, and the rest use explicit
    /// serializer pairs.
    /// </summary>
    private void registerTypes()
    {
        registType<Chess>(HopeProtocol.CustomTypeCodes.Chess);
        registType<CreatureAttribute>(HopeProtocol.CustomTypeCodes.CreatureAttribute);
        registType<MmoClientItem>(HopeProtocol.CustomTypeCodes.ClientItem);
        registType<PropEntity>(HopeProtocol.CustomTypeCodes.Property);

        registType<BattleInstruction>(HopeProtocol.CustomTypeCodes.Skill);
        registType<BattleState>(HopeProtocol.CustomTypeCodes.BattleState);


        PhotonPeer.RegisterType(typeof(ObjectId), (byte)HopeProtocol.CustomTypeCodes.ObjectId, HopeProtocol.SerializeObjectId, HopeProtocol.DeserializeObjectId);

        PhotonPeer.RegisterType(typeof(Vector), (byte)HopeProtocol.CustomTypeCodes.Vector, CustomProtocol.SerializeVector, CustomProtocol.DeserializeVector);
        PhotonPeer.RegisterType(typeof(BattleUnitId), (byte)HopeProtocol.CustomTypeCodes.CreatureUnitId, CustomProtocol.SerializeBattleUnitId, CustomProtocol.DeserializeBattleUnitId);
        PhotonPeer.RegisterType(typeof(IntItem), (byte)HopeProtocol.CustomTypeCodes.Gain, CustomProtocol.SerializeGain, CustomProtocol.DeserializeGain);
        PhotonPeer.RegisterType(typeof(ByteItem), (byte)HopeProtocol.CustomTypeCodes.Spell, CustomProtocol.SerializeSpell, CustomProtocol.DeserializeSpell);
        PhotonPeer.RegisterType(typeof(DateTime), (byte)HopeProtocol.CustomTypeCodes.DateTime, CustomProtocol.SerializeDateTime, CustomProtocol.DeserializeDateTime);
        PhotonPeer.RegisterType(typeof(IntIntItem), (byte)HopeProtocol.CustomTypeCodes.IntInt, CustomProtocol.SerializeIntInt, CustomProtocol.DeserializeIntInt);
        PhotonPeer.RegisterType(typeof(PropRequirementItem), (byte)HopeProtocol.CustomTypeCodes.PropRequirementItem, CustomProtocol.SerializePropRequirementItem, CustomProtocol.DeserializePropRequirementItem);

        PhotonPeer.RegisterType(typeof(LandVector), (byte)HopeProtocol.CustomTypeCodes.LandVector, CustomProtocol.SerializeLandVector, CustomProtocol.DeserializeLandVector);
        PhotonPeer.RegisterType(typeof(LandRegion), (byte)HopeProtocol.CustomTypeCodes.LandRegion, CustomProtocol.SerializeLandRegion, CustomProtocol.DeserializeLandRegion);

    }

    /// <summary>
    /// Registers T with HopeProtocol and with Photon under the same code, using
    /// FastSerializer&lt;T&gt; for both directions.
    /// </summary>
    public static void registType<T>(HopeProtocol.CustomTypeCodes code)
    {
        HopeProtocol.registType<T>(code);
        PhotonPeer.RegisterType(typeof(T), (byte)code, FastSerializer<T>.Serialize, FastSerializer<T>.Deserialize);
    }

    /// <summary>
    /// A null callback is logged and ignored. The same callback added twice is kept twice and
    /// called twice per response.
    /// </summary>
    public static void AddResponseListener(OperationCode code, ResponseDelegate callback)
    {
        if (callback == null)
        {
            Debug.LogError("Failed to add listener because the given callback is null!");
            return;
        }

        if (!OperationHandlers.ContainsKey(code))
        {
            OperationHandlers.Add(code, new List<ResponseDelegate>());
        }

        OperationHandlers[code].Add(callback);
    }

    public static void AddEventListener(EventCode code, EventDelegate callback)
    {
        if (callback == null)
        {
            Debug.LogError("Failed to add listener because the given callback is null!");
            return;
        }

        if (!EventHandlers.ContainsKey(code))
        {
            EventHandlers.Add(code, new List<EventDelegate>());
        }
        EventHandlers[code].Add(callback);
    }

    public static void AddSubEventListener(SubEventCode code, EventDelegate callback)
    {
        if (callback == null)
        {
            Debug.LogError("Failed to add listener because the given callback is null!");
            return;
        }

        if (!SubEventHandlers.ContainsKey(code))
        {
            SubEventHandlers.Add(code, new List<EventDelegate>());
        }
        SubEventHandlers[code].Add(callback);
    }

    /// <summary>
    /// Removes only the first listener whose method and target both match. A delegate created later
    /// for the same instance method can therefore remove the one stored earlier, and a callback
    /// added twice needs two removals.
    /// </summary>
    public static void RemoveResponseListener(OperationCode code, ResponseDelegate callback)
    {
        if (!OperationHandlers.ContainsKey(code))
        {
            return;
        }

        var handlers = OperationHandlers[code];
        var opCallback = handlers.Find(x => x.Method == callback.Method && x.Target == callback.Target);
        if (opCallback == null)
        {
            return;
        }

        handlers.Remove(opCallback);
    }

    public static void RemoveEventListener(EventCode code, EventDelegate callback)
    {
        if (!EventHandlers.ContainsKey(code))
        {
            return;
        }

        var handlers = EventHandlers[code];
        var eventCallback = handlers.Find(x => x.Method == callback.Method && x.Target == callback.Target);
        if (eventCallback == null)
        {
            return;
        }

        handlers.Remove(eventCallback);
    }

    public static void RemoveSubEventListener(SubEventCode code, EventDelegate callback)
    {
        if (!SubEventHandlers.ContainsKey(code))
        {
            return;
        }

        var handlers = SubEventHandlers[code];
        var eventCallback = handlers.Find(x => x.Method == callback.Method && x.Target == callback.Target);
        if (eventCallback == null)
        {
            return;
        }

        handlers.Remove(eventCallback);
    }

    /// <summary>
    /// Loops over a ToArray snapshot, so handlers can add or remove listeners for the same code
    /// during dispatch without breaking the loop.
    /// </summary>
    private static void SendResponseMessage(OperationCode code, OperationResponse response)
    {
        if (!OperationHandlers.ContainsKey(code))
        {
            return;
        }

        foreach (var value in OperationHandlers[code].ToArray())
        {
            value(response);
        }

    }

    /// <summary>
    /// Event-code dispatch over a snapshot, the same way as SendResponseMessage.
    /// </summary>
    private static void SendEventMessage(EventCode code, EventData eventData)
    {
        if (!EventHandlers.ContainsKey(code))
        {
            return;
        }

        foreach (var value in EventHandlers[code].ToArray())
        {
            value(eventData);
        }

    }

    /// <summary>
    /// Sub-event dispatch over a snapshot. The whole EventData is passed on, with the sub-code
    /// still at key 255.
    /// </summary>
    private static void SendEntityEventMessage(SubEventCode code, EventData data)
    {
        if (!SubEventHandlers.ContainsKey(code))
        {
            return;
        }

        foreach (var value in SubEventHandlers[code].ToArray())
        {
            value(data);
        }

    }

    /// <summary>
    /// JSON body shape for HTTP posts, with the form fields nested under data.attributes.
    /// </summary>
    public class DiscuzRequestObject
    {
        public Data data;

        public class Data
        {
            public Dictionary<string, string> attributes;
        }
    }

    /// <summary>
    /// JSON shape of a login reply, with the token fields under data.attributes.
    /// </summary>
    public class DiscuzLoginResponse
    {
        public Data data;

        public class Data
        {
            public string type;
            public string id;
            public Attribute attributes;
        }

        public class Attribute
        {
            public string token_type;
            public string expires_in;
            public string access_token;
            public string refresh_token;
        }
    }

    /// <summary>
    /// JSON shape of an order reply, with the order and payment fields under data.attributes.
    /// </summary>
    public class OrderResponse
    {
        public Data data;

        public class Data
        {
            public string type;
            public string id;
            public Attribute attributes;
        }

        public class Attribute
        {
            public string order_sn;
            public int amount;
            public byte status;
            public byte game_status;
            public byte item_id;
            public string prepay_id;
            public string package;
            public string noncestr;
            public string timestamp;
            public string sign;
        }
    }


    /// <summary>
    /// Error body for non-422 failures: a list of errors, each with a numeric status and a string
    /// code that PostRequest matches on.
    /// </summary>
    public class ErrorResponse
    {
        public Error[] errors;

        public class Error
        {
            public int status;
            public string code;
        }
    }

    /// <summary>
    /// This is a coroutine and must be run through StartCoroutine. It serializes
    /// {"data":{"attributes":{...}}}, posts it to ApiServer/route with a JSON content type, and
    /// passes the finished request to PostRequest.
    /// </summary>
    public static IEnumerator SendHttpPost(string route, string defaultErrorMessage, Dictionary<string, string> data, Action<string> callback)
    {
        DiscuzRequestObject obj = new DiscuzRequestObject();
        obj.data = new DiscuzRequestObject.Data();
        obj.data.attributes = data;

        string json = JsonConvert.SerializeObject(obj);
        byte[] postData = System.Text.Encoding.Default.GetBytes(json);

        var url = GameManager.Settings.ApiServer + "/" + route;
        var webRequest = new UnityWebRequest(url, "POST");
        webRequest.uploadHandler = new UploadHandlerRaw(postData);
        webRequest.downloadHandler = new DownloadHandlerBuffer();

        webRequest.SetRequestHeader("Content-Type", "application/json");


        yield return webRequest.SendWebRequest();

        PostRequest(webRequest,defaultErrorMessage, callback);
    }

    /// <summary>
    /// If GameManager.Settings is null it ends at once and never calls back. Otherwise it sends a
    /// GET to ApiServer/route and passes the result to PostRequest.
    /// </summary>
    public static IEnumerator SendHttpGet(string route, string defaultErrorMessage, Action<string> callback)
    {
        if (GameManager.Settings == null)
        {
            yield break;
        }
        var url = GameManager.Settings.ApiServer + "/" + route;
        Debug.LogFormat("Get URL: "+url);
        var webRequest = UnityWebRequest.Get(url);

        yield return webRequest.SendWebRequest();

        PostRequest(webRequest, defaultErrorMessage, callback);

    }

    /// <summary>
    /// On success the callback receives the body text, while a failure never calls it. Other
    /// failures parse ErrorResponse, and any exception there, such as from an empty or non-JSON
    /// body, falls back to showing defaultErrorMessage.
    /// </summary>
    public static void PostRequest(UnityWebRequest webRequest, string defaultErrorMessage, Action<string> callback)
    {
        if (webRequest.isHttpError || webRequest.isNetworkError)
        {
            // A 422 reply holds a list of errors, each with a code and several detail strings.
            // Every detail string is logged and shown separately.
            if (webRequest.responseCode == 422)
            {
                var json = webRequest.downloadHandler.text;
                JsonSerializerSettings jsonSetting = new JsonSerializerSettings();
                jsonSetting.NullValueHandling = NullValueHandling.Ignore;
                jsonSetting.MissingMemberHandling = MissingMemberHandling.Ignore;
                var error = JsonConvert.DeserializeObject<Error422Response>(json, jsonSetting);
                foreach (var error422 in error.errors)
                {
                    Debug.LogErrorFormat("code={0}", error422.code);
                    foreach (var errorDetail in error422.detail)
                    {
                        Debug.LogErrorFormat("detail={0}", errorDetail);
                        TopMessageViewModel.Show(errorDetail);
                    }
                }
            }
            else
            {
                try
                {
                    ErrorResponse response = JsonConvert.DeserializeObject<ErrorResponse>(webRequest.downloadHandler.text);
                    foreach (var error in response.errors)
                    {
                        // "ban_user" and "login_failed" get fixed messages, and continue skips
                        // showing the raw code for them. Any other code is shown as is.
                        if (error.code == "ban_user")
                        {
                            TopMessageViewModel.Show("账号被禁用");
                            continue;
                        }
                        if (error.code == "login_failed")
                        {
                            TopMessageViewModel.Show("用户名或密码错误");
                            continue;
                        }

                        TopMessageViewModel.Show(error.code);
                    }
                }
                catch(Exception)
                {
                    TopMessageViewModel.Show(defaultErrorMessage);
                    Debug.LogErrorFormat("未知错误:{0},{1},{2}", webRequest.url, webRequest.error, webRequest.responseCode);
                }
            }
        }
        else
        {
            callback?.Invoke(webRequest.downloadHandler.text);
        }
    }
}
