namespace SAP.Inventory.Application
{
    /// <summary>
    /// The import's key column names, data map names and messages. In the messages, {0} is the
    /// key column name and {1} the record's key unless said otherwise.
    /// </summary>
    public static class IntegrationStringResources
    {
        #region Key columns and data map names

        public const string PCC_PHYCOUNT_PK = "PCC_PHYCOUNT_PK";
        public const string PA_ADJUST_PK = "PA_ADJUST_PK";
        public const string PX_TRANSFER_PK = "PX_TRANSFER_PK";
        public const string PR_RECEIPT_PK = "PR_RECEIPT_PK";
        public const string DRAWDOWN_PK = "DRAWDOWN_PK";

        /// <summary>
        /// The vendor category of inventory vendors, and the system name of the data maps.
        /// </summary>
        public const string Inventory = "Inventory";
        public const string Order = "Order";
        public const string OrderID = "OrderID";
        public const string OrderLineItem = "OrderLineItem";
        public const string OrderLineItemID = "OrderLineItemID";

        #endregion

        #region Counts and adjustments

        /// <summary>{0} is the record's key.</summary>
        public const string QuantityLessThanZeroMessage = "Record {0}: the quantity is less than zero.";
        /// <summary>{0} is the record's key.</summary>
        public const string QuantityExceedMaxValueMessage = "Record {0}: the quantity exceeds 999999999.999.";
        /// <summary>{2} is the storeroom.</summary>
        public const string StoreroomNotExistsMessage = "{0} {1}: storeroom {2} does not exist.";
        /// <summary>{2} is the part number, {3} the storeroom.</summary>
        public const string ItemNumberNotInStoreroomMessage = "{0} {1}: part {2} does not exist in storeroom {3}.";

        #endregion

        #region Transfers

        /// <summary>{2} is the target part number, {3} the source part number.</summary>
        public const string PartTransferSameStoreroomValidMessage = "{0} {1}: within one storeroom the target part {2} must be the source part {3}.";
        /// <summary>{2} is the part number, {3} the storeroom, {4} the part's bin and {5} the given bin.</summary>
        public const string PartTransferDifferentStoreroomValidMessage = "{0} {1}: part {2} in storeroom {3} is in bin {4}, not in bin {5}.";
        /// <summary>{2} is the part number, {3} the storeroom, {4} the available and {5} the transfer quantity.</summary>
        public const string TransferQtyLessAvailableQtyMessage = "{0} {1}: part {2} in storeroom {3} has {4} available, less than the transfer quantity {5}.";
        public const string PartTransferMaxQuantityValidMessage = "{0} {1}: the transfer quantity exceeds 999999999.999.";

        #endregion

        #region Receipts

        /// <summary>{2} is the part's bin and {3} the given bin.</summary>
        public const string PartReceiveBinLocationValidMessage = "{0} {1}: the part is in bin {2}, not in bin {3}.";
        public const string PartReceiveUnitPriceValidMessage = "{0} {1}: the unit cost must be at least 0.001.";
        public const string PartReceiveQuantityValidMessage = "{0} {1}: the receive quantity must be greater than zero.";
        public const string PartReceiveOrderDateValidMessage = "{0} {1}: the receive date is before the order date.";
        public const string QuantityGreaterThanInStockMessage = "{0} {1}: the quantity to reverse is greater than the quantity left in stock.";
        /// <summary>{2} is the order number.</summary>
        public const string OrderLineItemNotExists = "{0} {1}: the line item of order {2} does not exist.";
        /// <summary>{2} is the order number, {3} the line.</summary>
        public const string PartReceiveQuantityGreaterThanOrderQuantityValidationMessage = "{0} {1}: the receive quantity is greater than the quantity ordered on order {2} line {3}.";
        /// <summary>{2} is the order number, {3} the line.</summary>
        public const string PartReceiveTotalQuantityGreaterThanOrderQuantityValidationMessage = "{0} {1}: the total received quantity is greater than the quantity ordered on order {2} line {3}.";
        /// <summary>{2} is the order number, {3} the line, {4} the invoice number.</summary>
        public const string PartReceiveDuplicateInvoiceExists = "{0} {1}: order {2} line {3} has already been received on invoice {4}.";
        /// <summary>{2} is the order number, {3} the line, {4} the invoice number.</summary>
        public const string PartReceiveInvoiceDoesNotExists = "{0} {1}: order {2} line {3} has no receipt on invoice {4}.";
        /// <summary>{2} is the order number, {3} the line, {4} the invoice number.</summary>
        public const string PartReceiveMultipleInvoiceExists = "{0} {1}: order {2} line {3} has more than one receipt on invoice {4}.";
        /// <summary>{2} is the order number, {3} the line, {4} the invoice number.</summary>
        public const string PartReceiveEditIncreaseInQuantity = "{0} {1}: the reversal of order {2} line {3} on invoice {4} is greater than the quantity received.";
        /// <summary>{2} is the order number, {3} the line, {4} the invoice number.</summary>
        public const string ReceiveLineItemDeleteConflict = "{0} {1}: the receipt of order {2} line {3} on invoice {4} can't be reversed, because the stock has moved since.";
        /// <summary>{2} is the order number, {3} the line, {4} the invoice number.</summary>
        public const string ReceiveLineItemDeleteConflictWithNewPriceForAdjustment = "{0} {1}: the receipt of order {2} line {3} on invoice {4} can't be reversed, because a price adjustment comes before it.";

        #endregion

        #region Vendors, purchase orders and orders

        /// <summary>{2} is the vendor code.</summary>
        public const string ActiveVendorNotExists = "{0} {1}: no active vendor {2} exists.";
        /// <summary>{2} is the vendor code.</summary>
        public const string VendorNotActive = "{0} {1}: vendor {2} is not active.";
        /// <summary>{2} is the vendor code.</summary>
        public const string InventoryCategoryNotAssignedToVendor = "{0} {1}: vendor {2} does not have the Inventory category.";
        /// <summary>{2} is the purchase order number, {3} the vendor code.</summary>
        public const string PurchaseOrderNotExists = "{0} {1}: purchase order {2} of vendor {3} does not exist.";
        /// <summary>{2} is the purchase order number.</summary>
        public const string PurchaseOrderAccountMessage = "{0} {1}: purchase order {2} has no integration account.";
        /// <summary>{2} is the part number.</summary>
        public const string PartNotExists = "{0} {1}: part {2} does not exist.";
        /// <summary>{2} is the order number, {3} the line.</summary>
        public const string OrderLineItemMappingNotExists = "{0} {1}: order {2} line {3} is not mapped to an order line.";
        /// <summary>{2} is the order line.</summary>
        public const string MappedOrderLineNotExists = "{0} {1}: the order line mapped to line {2} does not exist.";
        /// <summary>{2} is the order number.</summary>
        public const string MappedOrderNotExists = "{0} {1}: the order mapped to order {2} does not exist.";
        /// <summary>{0} is the order number and {1} the line.</summary>
        public const string DrawDownsAndPO_OrderLineItemComment = "SAP order {0} line {1}";
        /// <summary>{0} is the record's key.</summary>
        public const string DrawDownsAndPO_CannotDeleteFullReceipt = "Record {0}: a line that has been received in full can't be deleted.";
        /// <summary>{0} is the record's key.</summary>
        public const string DrawDownsAndPO_CannotReduceOrderQuantity = "Record {0}: the order quantity can't be less than the quantity received.";

        #endregion
    }
}
