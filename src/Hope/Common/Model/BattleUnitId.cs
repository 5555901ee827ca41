using System;

namespace Hope.Common.Model
{
    /// <summary>
    /// Names one battle unit by camp, row and order. A value type: a copy of Nil can be filled in.
    /// </summary>
    public struct BattleUnitId : IEquatable<BattleUnitId>
    {
        /// <summary>
        /// No unit; its order is 0, which no seat has.
        /// </summary>
        public static readonly BattleUnitId Nil = new BattleUnitId();

        /// <summary>
        /// The defenders' back row, third seat.
        /// </summary>
        public static readonly BattleUnitId B_B_3 = new BattleUnitId(BattleCamp.Defender, BattleRow.Back, BattleUnitOrder.Third);

        public BattleCamp Camp;
        public BattleRow Row;
        public BattleUnitOrder Order;

        public BattleUnitId(BattleCamp camp, BattleRow row, BattleUnitOrder order)
        {
            Camp = camp;
            Row = row;
            Order = order;
        }

        /// <summary>
        /// Reads a video record's unit key: 100 + camp * 10 + row * 5 + order - 1.
        /// </summary>
        public static BattleUnitId FromByte(byte key)
        {
            var index = key - 100;
            return new BattleUnitId((BattleCamp)(index / 10), (BattleRow)(index % 10 / 5), (BattleUnitOrder)(index % 5 + 1));
        }

        /// <summary>
        /// True when the id names a seat: its order is 1 to 5.
        /// </summary>
        public bool IsValid()
        {
            return Order >= BattleUnitOrder.First && Order <= BattleUnitOrder.Fifth;
        }

        public static bool operator ==(BattleUnitId a, BattleUnitId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(BattleUnitId a, BattleUnitId b)
        {
            return !a.Equals(b);
        }

        public bool Equals(BattleUnitId other)
        {
            return Camp == other.Camp && Row == other.Row && Order == other.Order;
        }

        public override bool Equals(object obj)
        {
            return obj is BattleUnitId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Camp, Row, Order);
        }

        public override string ToString()
        {
            return string.Format("{0}_{1}_{2}", Camp, Row, Order);
        }
    }
}
