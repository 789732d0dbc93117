/*
 * A plain record for one credits entry: id, name, category and comments.
 */
namespace Fenmevan.WorldContent
{
    public class CreditData
    {
        public int id { get; set; }
        public string name { get; set; }
        public string category { get; set; }
        public string comments { get; set; }
    }
}
