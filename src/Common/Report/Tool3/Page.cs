namespace Common.Report.Tool3
{
    /// <summary>
    /// One printed page of a report; its content is a table.
    /// </summary>
    public class Page
    {
        private readonly Table table_ = new Table();

        public Table Table
        {
            get
            {
                return table_;
            }
        }
    }
}
