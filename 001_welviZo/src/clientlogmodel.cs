/*
 * A plain record tying a shop id and a table name to a text payload.
 */
namespace welviZo.logs
{
    public class clientlogmodel
    {
        public int shopid { get; set; }
        public string tablename{ get; set; }
        public string shopdata{ get; set; }
    }
}
