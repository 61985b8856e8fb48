// The goods-number look-up OfficeController.GoodsWorkflow calls in a memcached server: no file says what it answers.
using System;

namespace MELVABEX.Utils
{
    public static class MemcachedHelper
    {
        public static string GetGoodsNo(string goodsNo)
        {
            throw new NotSupportedException();
        }
    }
}
