namespace Hope.Common.Code
{
    /// <summary>
    /// Parameter keys of operations and events. Key1 to Key5 and 多用途参数1 to 多用途参数5 are the
    /// positional keys 1 to 5; the named keys follow from 6, so one payload never repeats a key.
    /// Constants rather than an enum, because callers pass them straight as byte keys.
    /// </summary>
    public static class ParameterCode
    {
        public const byte Key1 = 1;
        public const byte Key2 = 2;
        public const byte Key3 = 3;
        public const byte Key4 = 4;
        public const byte Key5 = 5;

        public const byte 多用途参数1 = 1;
        public const byte 多用途参数2 = 2;
        public const byte 多用途参数3 = 3;
        public const byte 多用途参数4 = 4;
        public const byte 多用途参数5 = 5;

        public const byte MapId = 6;
        public const byte Vector = 7;
        public const byte Id = 8;
        public const byte Mp = 9;
        public const byte SubCode = 10;
        public const byte Target = 11;
        public const byte FunctionId = 12;
        public const byte FightEventCode = 13;
        public const byte UnitId = 14;
        public const byte Message = 15;
        public const byte Flag = 16;
        public const byte Level = 17;
        public const byte Type = 18;
        public const byte Name = 19;
        public const byte Exp = 20;
        public const byte ExpMax = 21;
        public const byte Star = 22;
        public const byte Fragment = 23;
        public const byte IsActive = 24;
        public const byte FragmentConsume = 25;
        public const byte Follow = 26;
        public const byte Power = 27;
        public const byte Attribute = 28;
        public const byte SpellLevel = 29;
        public const byte GainIdList = 30;
        public const byte PropId = 31;
        public const byte ShopItemAmount = 32;
        public const byte Id2 = 33;
        public const byte Kind = 34;
        public const byte Name2 = 35;
        public const byte List = 36;
        public const byte Data = 37;
        public const byte Data1 = 38;
    }
}
