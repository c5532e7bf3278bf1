namespace CMN
{
    /// <summary>
    /// Rows of any query, kept as plain records.
    /// </summary>
    public static class DBRecord
    {
        /// <summary>
        /// One row; it belongs to no table, so it is only read, never created or deleted.
        /// </summary>
        public class Item : DBItem<Item>
        {
        }
    }
}
