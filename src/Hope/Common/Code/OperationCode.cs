/*
 * Gives each operation the client can send its own byte value, numbered consecutively from 1 to 39
 * with none shared, so a code read back names exactly one operation.
 */
namespace Hope.Common.Code
{
    /// <summary>
    /// Operation codes the client sends with PhotonPeer.OpCustom. OperationEvent carries an
    /// OperationEventCode at key 255; ResponseFactory finds a response component by member name.
    /// </summary>
    public enum OperationCode : byte
    {
        宠物洗点 = 1,
        宠物保存点 = 2,
        LoadBattleProps = 3,
        LoadBattleAnimals = 4,
        BattlePlayEnd = 5,
        Battle_MakeDecision = 6,
        GetFightVideos = 7,
        SetFightVideoDone = 8,
        ConfirmPanelResponse = 9,
        /// <summary>
        /// A reply to this with ErrorCodes.AssetsReq means the account has no character yet.
        /// </summary>
        EnterGame = 10,
        PropOperation = 11,
        StartMoveRequest = 12,
        CreatePlayer = 13,
        CharacterAssignableAttributeSave = 14,
        Auth = 15,
        CreatePlayerCharacter = 16,
        Logout = 17,
        SetDestination = 18,
        MmoMove = 19,
        GetSkillList = 20,
        OperationEvent = 21,
        ReloadTaskEntityList = 22,
        AnimalAttribute = 23,
        AnimalActive = 24,
        BattleEnd = 25,
        游戏_商店购买道具 = 26,
        购买道具 = 27,
        AddItemTest = 28,
        道具操作 = 29,
        购买 = 30,
        行囊_使用道具 = 31,
        /// <summary>
        /// The response component for each of these is found by member name, with the Response
        /// ending as part of that name, so renaming any member here changes which component handles
        /// its reply.
        /// </summary>
        GetMarketItemDetailResponse = 32,
        BuyFromMarketResponse = 33,
        ListSellerAvailableItemsResponse = 34,
        ListSellerOnSaleItemsResponse = 35,
        SellToMarketResponse = 36,
        ReSellToMarketResponse = 37,
        RetrieveFromMarketResponse = 38,
        PayUnifiedOrderResponse = 39
    }
}
