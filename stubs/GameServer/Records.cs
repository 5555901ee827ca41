// Stand-in for the game's servers: what a run scripts (Answer, ServerEvent) and what the stand-in records (SentOperation, WebRequestRecord).
using System;
using System.Collections.Generic;
using System.Globalization;
using ExitGames.Client.Photon;

namespace GameServer
{
    /// <summary>What the server stand-in does for one operation: a response, then events.</summary>
    public sealed class Answer
    {
        /// <summary>False: send no OperationResponse, only the Events.</summary>
        public bool Respond = true;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();
        public List<ServerEvent> Events = new List<ServerEvent>();

        public Answer()
        {
        }

        public Answer(short returnCode, Dictionary<byte, object> parameters = null, string debugMessage = null)
        {
            ReturnCode = returnCode;
            Parameters = parameters ?? new Dictionary<byte, object>();
            DebugMessage = debugMessage;
        }

        /// <summary>Adds an event to push after the response; returns this answer.</summary>
        public Answer Then(ServerEvent serverEvent)
        {
            Events.Add(serverEvent);
            return this;
        }
    }

    /// <summary>An event the server stand-in sends to the client.</summary>
    public sealed class ServerEvent
    {
        public byte Code;
        public Dictionary<byte, object> Parameters;

        public ServerEvent(byte code, Dictionary<byte, object> parameters = null)
        {
            Code = code;
            Parameters = parameters ?? new Dictionary<byte, object>();
        }

        /// <summary>
        /// A sub event: EventCode.EntityEvent (found in the game by reflection) with the sub code at
        /// key 255, boxed as SubEventCode's underlying type (an enum value is converted likewise).
        /// </summary>
        public static ServerEvent Sub(object subCode, Dictionary<byte, object> parameters = null)
        {
            var entityEvent = Convert.ToByte(GameCodes.Value("EntityEvent", "EventCode"), CultureInfo.InvariantCulture);
            var value = subCode;
            if (value is Enum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            }
            else
            {
                var subType = GameCodes.FindType("SubEventCode");
                if (subType != null && subType.IsEnum)
                {
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(subType), CultureInfo.InvariantCulture);
                }
            }

            var copy = parameters == null ? new Dictionary<byte, object>() : new Dictionary<byte, object>(parameters);
            copy[255] = value;
            return new ServerEvent(entityEvent, copy);
        }

        public override string ToString()
        {
            var name = GameCodes.NameOf("EventCode", Code) ?? Code.ToString(CultureInfo.InvariantCulture);
            return name + " " + PhotonWire.Describe(Parameters);
        }
    }

    /// <summary>One operation the client sent, as the server stand-in received it.</summary>
    public sealed class SentOperation
    {
        public byte Code;
        public Dictionary<byte, object> Parameters;
        public bool Reliable;
        public byte ChannelId;

        /// <summary>The OperationEventCode at key 255 when Code is OperationCode.OperationEvent, else null.</summary>
        public short? SubCode;

        /// <summary>The OperationCode member name (or the number), with ":" and the OperationEventCode name for operation events.</summary>
        public string Name
        {
            get
            {
                var name = GameCodes.NameOf("OperationCode", Code) ?? Code.ToString(CultureInfo.InvariantCulture);
                if (SubCode.HasValue)
                {
                    name += ":" + (GameCodes.NameOf("OperationEventCode", SubCode.Value) ?? SubCode.Value.ToString(CultureInfo.InvariantCulture));
                }
                return name;
            }
        }

        public override string ToString()
        {
            return Name + " " + PhotonWire.Describe(Parameters) + (Reliable ? string.Empty : " (unreliable, channel " + ChannelId + ")");
        }
    }

    /// <summary>One request the web API stand-in received.</summary>
    public sealed class WebRequestRecord
    {
        public string Method;

        /// <summary>Path and query as sent.</summary>
        public string Url;

        /// <summary>Path without the query.</summary>
        public string Path;
        public string Body;
        public string Authorization;
        public int Status;

        public override string ToString()
        {
            return Method + " " + Url + " -> " + Status;
        }
    }
}
