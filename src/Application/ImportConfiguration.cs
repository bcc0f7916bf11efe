using System;

namespace SAP.Inventory.Application
{
    /// <summary>
    /// The settings of one integration that the draw-down and purchase order import uses for the
    /// records it creates.
    /// </summary>
    [Serializable]
    public class ImportConfiguration
    {
        public int IntegrationID { get; set; }

        public int FasterUserID { get; set; }

        public int? TaxCode { get; set; }

        public int ShippingLocation { get; set; }

        public string VendorCountry { get; set; }

        public string VendorState { get; set; }

        public string UnitOfOrder { get; set; }

        public string UnitOfIssue { get; set; }

        public decimal UnitMultiplier { get; set; }

        public int ItemTypeID { get; set; }
    }

    /// <summary>
    /// Rejects an import row. It is not a ValidationException, so the business objects let it
    /// through and their transaction rolls back.
    /// </summary>
    [Serializable]
    public class RollbackException : Exception
    {
        public RollbackException(string message)
            : base(message)
        {
        }
    }
}
