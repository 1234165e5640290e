using Json;

namespace Assets.Core.Dependencies.Payments
{
    /// <summary>
    /// A product as the store lists it: its id (Sku), shown title and formatted price.
    /// </summary>
    public class Product
    {
        [Json("sku")] public string Sku;
        [Json("title")] public string Title;
        [Json("price")] public string Price;
    }
}
