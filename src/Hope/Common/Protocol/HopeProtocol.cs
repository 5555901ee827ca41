using System;
using System.Collections;
using System.Collections.Generic;
using MongoDB.Bson;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// The custom types that travel as Photon parameters, and the codes both sides register them
    /// under.
    /// </summary>
    public static class HopeProtocol
    {
        public enum CustomTypeCodes : byte
        {
            Chess = 1,
            CreatureAttribute = 2,
            ClientItem = 3,
            Property = 4,
            Skill = 5,
            BattleState = 6,
            ObjectId = 7,
            Vector = 8,
            CreatureUnitId = 9,
            Gain = 10,
            Spell = 11,
            DateTime = 12,
            IntInt = 13,
            PropRequirementItem = 14,
            LandVector = 15,
            LandRegion = 16
        }

        private static readonly Dictionary<Type, CustomTypeCodes> typeCodes = new Dictionary<Type, CustomTypeCodes>();
        private static readonly Dictionary<CustomTypeCodes, Type> codeTypes = new Dictionary<CustomTypeCodes, Type>();

        /// <summary>
        /// Records that T travels under code. Registering a code again replaces its type.
        /// </summary>
        public static void registType<T>(CustomTypeCodes code)
        {
            lock (typeCodes)
            {
                if (codeTypes.TryGetValue(code, out var old))
                {
                    typeCodes.Remove(old);
                }

                typeCodes[typeof(T)] = code;
                codeTypes[code] = typeof(T);
            }
        }

        /// <summary>
        /// The 12 bytes of the id.
        /// </summary>
        public static byte[] SerializeObjectId(object obj)
        {
            return ((ObjectId)obj).ToByteArray();
        }

        public static object DeserializeObjectId(byte[] data)
        {
            return new ObjectId(data);
        }

        /// <summary>
        /// Sets value from the parameter whose key is code (a byte written as text); a missing key
        /// leaves it unchanged. A list arrives as an array and is copied into a new list of T.
        /// </summary>
        public static void ConvertSingleString<T>(Dictionary<byte, object> data, string code, ref T value)
        {
            if (data != null && data.TryGetValue(byte.Parse(code), out var v))
            {
                if (!(v is T) && v is IEnumerable items)
                {
                    var list = (IList)Activator.CreateInstance(typeof(T));
                    foreach (var item in items)
                    {
                        list.Add(item);
                    }
                    v = list;
                }
                value = (T)v;
            }
        }

        /// <summary>
        /// Sets value from the parameter under code; a missing key leaves it unchanged.
        /// </summary>
        public static void ConvertSingle<T>(Dictionary<byte, object> data, byte code, ref T value)
        {
            if (data.TryGetValue(code, out var v))
            {
                value = (T)v;
            }
        }
    }
}
