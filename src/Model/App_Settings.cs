/*
 * Row type that sqlite-net maps to a SQLite table of app settings, one column per public property.
 */
namespace speaktome.Model
{
    public class App_Settings
    {
        /// <summary>
        /// The database fills in _id when a row is inserted.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int _id { get; set; }
        public int settings_id { get; set; }
        public string language { get; set; }
        public int fontsize { get; set; }
        public int fontcolor { get; set; }
        public int clear_text { get; set; }
        public int insert_text { get; set; }
        public int stop_input { get; set; }
    }
}
