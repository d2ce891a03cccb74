/*
 * Plain data shapes: ProductBreakout pairs a shop's product and vendor codes with units of measure
 * and a unit size, while BreakoutSync carries only a breakout id and a shop id.
 */
namespace welviZo
{
    public class ProductBreakout
    {
        public int breakoutid { get; set; }
        public int shopid { get; set; }
        public string productcode { get; set; }
        public string vendorcode { get; set; }
        public int vendorid { get; set; }
        public string uom { get; set; }
        public string vendoruom { get; set; }
        public int unitsize { get; set; }
    }
    public class BreakoutSync
    {
        public int breakoutid { get; set; }
        public int shopid { get; set; }
    }
}
