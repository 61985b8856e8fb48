namespace MELVABEX.Utils
{
    /// <summary>
    /// Resource codes of the market materials pages, named as MarketController.Advertising names them. The codes follow the
    /// materials section's pattern (MarketController.GiftMaterials: 20501xx gifts, last two digits 02 add, 03 edit, 04 delete);
    /// no file gives the advertising pages' block, so they take the next free ones (20507xx materials, 20508xx placements).
    /// </summary>
    public static class Modules
    {
        public const long 礼品管理_新增 = 2050102;
        public const long 礼品管理_编辑 = 2050103;
        public const long 广告素材 = 2050701;
        public const long 广告素材_新增 = 2050702;
        public const long 广告素材_编辑 = 2050703;
        public const long 广告素材_删除 = 2050704;
        public const long 广告投放_新增 = 2050802;
        public const long 广告投放_编辑 = 2050803;
        public const long 广告投放_删除 = 2050804;
    }
}
