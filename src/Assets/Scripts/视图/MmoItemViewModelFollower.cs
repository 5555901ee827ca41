/*
 * Pairs an MmoItemViewModel with a byte Order, so a follower's view model and its place stay
 * together.
 */
namespace Assets.Scripts.视图
{
    public class MmoItemViewModelFollower
    {
        public MmoItemViewModel ViewModel;
        /// <summary>
        /// 跟随的序号
        /// </summary>
        public byte Order;

        public MmoItemViewModelFollower(MmoItemViewModel vm, byte order)
        {
            ViewModel = vm;
            Order = order;
        }
    }
}
