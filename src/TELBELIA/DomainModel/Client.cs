namespace TELBELIA.DomainModel
{
    /// <summary>
    /// A client of the local database; RemoteId links it to the cloud database's client.
    /// </summary>
    public class Client
    {
        public int ClientId { get; set; }
        public string FullName { get; set; }
        public string Medicaid { get; set; }
        public int? RemoteId { get; set; }
    }
}
