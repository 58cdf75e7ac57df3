/*
 * Row type for a SQLite table of languages, each row keyed by an auto-incremented _id.
 */
namespace speaktome.Model
{
    public class Languages
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int _id { get; set; }
        public string two_language { get; set; }
        public string language { get; set; }

        public string lang_name { get; set; }

        public int for_default { get; set; }
    }
}
