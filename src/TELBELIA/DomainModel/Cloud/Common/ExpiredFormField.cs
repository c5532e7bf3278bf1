using System;
using TELBELIA.DomainModel.Common;

namespace TELBELIA.DomainModel.Cloud.Common
{
    /// <summary>
    /// A row of the cloud procedures ExpiredIncomingDocumentFields / DueIncomingDocumentFields,
    /// completed with the names the report shows.
    /// </summary>
    public class ExpiredFormField
    {
        public int ClientId { get; set; }
        public DateTime ReceiveDate { get; set; }
        public string FormTitle { get; set; }
        public string PackageTitle { get; set; }
        public string Description { get; set; }

        public string ClientName { get; set; }
        public string SourceName { get; set; }
        public string CaseManagerName { get; set; }
        public ExpiredFormFieldType Type { get; set; }
        public string FormCode { get; set; }
    }
}
