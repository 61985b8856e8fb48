namespace MELVABEX
{
    /// <summary>
    /// Dictionary ids the product pieces name by type (`ProductController.ManufacturerParsing.cs`): no script holds them,
    /// so the id is chosen here, beside the other dictionary roots (1001xx).
    /// </summary>
    public static class DictType
    {
        /// <summary>The company-type dictionary a product's manufacturer is read from.</summary>
        public const long Type_Of_Corp = 100134;
    }
}
