namespace SAP.Inventory.Application
{
    public enum IntegrationLogLevel
    {
        Error,
        Log
    }

    public enum IntegrationLogMessageType
    {
        Error,
        Session
    }

    public enum STLInventoryImportType
    {
        PhysicalInventory,
        DrawDownsAndPO,
        PartReceive
    }

    public enum IXLATOInventoryImportType
    {
        PartTransfer
    }
}

namespace SAP.Inventory.Application.Enumeration
{
    /// <summary>
    /// The host's vendor status IDs.
    /// </summary>
    public enum VendorStatus
    {
        Active = 1
    }

    public enum OrderReceiveStatus
    {
        InProcess = 1
    }

    public enum InvoiceType
    {
        Invoice
    }
}

// The ERP reader's namespace, which the transfer import names; no job here needs its types.
namespace SAP.Inventory.Application.SAPHana
{
}
