namespace TELBELIA.DomainModel.Cloud.Common
{
    /// <summary>
    /// A client as the cloud database knows it: its Medicaid id and the provider serving it.
    /// </summary>
    public class CommonClient
    {
        public int Id { get; set; }
        public string Medicaid { get; set; }
        public string ProviderName { get; set; }
    }
}
