// Stand-in for the host inventory system, which can't be had here: inventory transactions and
// receipts over the in-memory HostStore. Only the members that src/ calls.
using System.Collections.Generic;
using System.Linq;
using FASTER.Application.Common;
using FASTER.Business.Vendor;

namespace FASTER.Business.Inventory
{
    public enum InventoryTransactionType
    {
        Receipt = 1,
        Variance = 2,
        TransferOut = 3,
        TransferIn = 4,
        PriceAdjust = 5
    }

    /// <summary>
    /// One inventory transaction of a part: a quantity moved, or a price adjustment (quantity 0).
    /// </summary>
    public class Transaction
    {
        public int TransactionID { get; set; }
        public int PartID { get; set; }
        public int InventoryTransactionTypeID { get; set; }
        public decimal Quantity { get; set; }
        public int ReceiveLineItemID { get; set; }

        /// <summary>
        /// The part's transaction just before the given one, or one whose ID is 0.
        /// </summary>
        public static Transaction GetPreviousTransaction(int partID, int transactionID)
        {
            return HostStore.Rows<Transaction>().LastOrDefault(t => t.PartID == partID && t.TransactionID < transactionID) ?? new Transaction();
        }
    }

    public static class TransactionHelper
    {
        /// <summary>
        /// Whether the quantity can still be taken out of the receipt's layer: no more than the
        /// receipt holds, nor than the part has on hand.
        /// </summary>
        public static bool ValidateDepletedLayerQtyLeft(int partID, int receiveLineItemID, decimal quantity)
        {
            decimal received = HostStore.Find<ReceiveLineItem>(receiveLineItemID)?.ReceiveQty ?? 0;
            return quantity <= System.Math.Min(received, HostStore.QuantityOnHand(partID));
        }
    }
}

namespace FASTER.BusinessInfo.Inventory
{
    public class ReceiveLineItemInfo
    {
        public int ReceiveLineItemID { get; set; }
        public int OrderLineItemID { get; set; }
        public int InvoiceID { get; set; }
        public decimal ReceiveQty { get; set; }
        public decimal UnitPrice { get; set; }
    }

    public class ReceiveLineItemInfoList : List<ReceiveLineItemInfo>
    {
        public static ReceiveLineItemInfoList GetInfoList(int orderLineItemID)
        {
            return Of(r => r.OrderLineItemID == orderLineItemID);
        }

        public static ReceiveLineItemInfoList GetInfoListByInvoiceID(int invoiceID)
        {
            return Of(r => r.InvoiceID == invoiceID);
        }

        private static ReceiveLineItemInfoList Of(System.Func<ReceiveLineItem, bool> match)
        {
            var list = new ReceiveLineItemInfoList();
            list.AddRange(HostStore.Rows<ReceiveLineItem>().Where(match).Select(r => HostStore.Copy(r, new ReceiveLineItemInfo())));
            return list;
        }
    }
}
