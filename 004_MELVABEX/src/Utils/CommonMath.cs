using Newtonsoft.Json;

namespace MELVABEX.Utils
{
    /// <summary>Subtraction of an amount (the purchase order's paid money, ProductController.PurchaseOrderUpdateByMoney).</summary>
    public static class CommonSub
    {
        public static decimal Subtract(decimal value, decimal amount)
        {
            return value - amount;
        }
    }

    /// <summary>Addition of an amount (the purchase order's paid money, ProductController.PurchaseOrderUpdateByMoney).</summary>
    public static class CommonSum
    {
        public static decimal Sum(decimal value, decimal amount)
        {
            return value + amount;
        }
    }

    /// <summary>JSON text of an object (the price maps of a put-in line, ProductController.GetPurchaseOrderByPutStorage).</summary>
    public static class JSON
    {
        public static T Create<T>(object value)
        {
            return (T)(object)JsonConvert.SerializeObject(value);
        }

        /// <summary>The JSON text of the object (a page's model, MarketController.MarketGiftCTUD).</summary>
        public static string stringify(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}

namespace MELVABEX.Utils
{
    /// <summary>The data-authority fields the purchase enquiry lists filter on (ProductController.PurchaseEnquiryList/GetPurchaseEnquiry).</summary>
    public static class OperateCodes
    {
        /// <summary>A record belongs to the member who added it.</summary>
        public const string Query = "AddBy.Id";
    }

    /// <summary>The page settings a reply may carry (ProductController.GetPurchaseEnquiry); the code sets none.</summary>
    public class PageSet
    {
    }

    /// <summary>The prefixes of bill numbers (ProductController.saveToPurchaseProduct).</summary>
    public enum BillPrefix
    {
        po
    }
}
