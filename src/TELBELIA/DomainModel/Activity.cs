using System;

namespace TELBELIA.DomainModel
{
    /// <summary>
    /// A period in which a client is served; an End of null means it is still open.
    /// </summary>
    public class Activity
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }

        /// <summary>
        /// True when the activity covers any day from from to to (whole days).
        /// </summary>
        public bool Overlaps(DateTime from, DateTime to)
        {
            return Start.Date <= to.Date && (!End.HasValue || End.Value.Date >= from.Date);
        }
    }
}
