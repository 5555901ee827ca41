namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// An official rank (table VIPObject): its id is the VIP level and its name the title shown. A
    /// level is reached by paying 充值条件 and donating 捐献条件 ingots; it then pays out silver and
    /// ingots every day.
    /// </summary>
    public class VIPObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public string 获取条件 { get; set; }
        public int 每日领取银币 { get; set; }
        public int 每日领取元宝 { get; set; }
        public int 充值条件 { get; set; }
        public int 捐献条件 { get; set; }
    }
}
