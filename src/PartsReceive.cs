/*
 * Imports one goods-receipt record from an external feed, identified by SapHanaPk, into local
 * vendor, purchase order, part, order and invoice data. It posts the record either as a new
 * receipt or as a reversal of an earlier one. DataPortal_Insert resolves the vendor, its purchase
 * order, the part and the mapped order line item in turn, updating each as it goes. A MovementType
 * starting with "101" goes to GoodsReceipt; any other value goes to GoodsReceiptReversal. Private
 * fields carry the looked-up objects between these helpers, and business failures collect in
 * _errorMessage. A non-empty _errorMessage ends the insert with a RollbackException, so the whole
 * transaction is undone.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Csla;
using SAP.Inventory.Application;
using System.Text;
using SAP.Inventory.Application.Enumeration;
using FASTER.Application.FieldConfiguration;
using FASTER.Application.Common;
using FASTER.Business.Vendor;
using FASTER.BusinessInfo.Part;
using FASTER.Business.Part;
using FASTER.Business.Integration;
using FASTER.BusinessInfo.Integration;
using FASTER.BusinessInfo.Inventory;
using FASTER.Business.Inventory;
using FASTER.Business.Vendor.PurchaseOrderAccount;
using Csla.Rules;
using Csla.Rules.CommonRules;
using FASTER.Business.Vendor.Criteria;

namespace SAP.Inventory.Business
{
    /// <summary>
    /// One receipt row with its own field values plus the working state of a single insert;
    /// instances come only from the data portal, because the constructor is private.
    /// </summary>
    [Serializable()]
    public class PartsReceive : BusinessBase<PartsReceive>
    {
        #region Business Methods

        /// <summary>
        /// Key of the incoming record; every error message pairs it with PR_RECEIPT_PK so a failure
        /// can be traced back to its source row.
        /// </summary>
        public static readonly PropertyInfo<string> SapHanaPkProperty = RegisterProperty<string>(c => c.SapHanaPk);
        public string SapHanaPk
        {
            get { return GetProperty(SapHanaPkProperty); }
            set { SetProperty(SapHanaPkProperty, value); }
        }

        /// <summary>
        /// DataPortal_Insert calls StartsWith("101") on this value: a match is posted as a receipt,
        /// and anything else is posted as a reversal.
        /// </summary>
        public static readonly PropertyInfo<string> MovementTypeProperty = RegisterProperty<string>(c => c.MovementType);
        public string MovementType
        {
            get { return GetProperty(MovementTypeProperty); }
            set { SetProperty(MovementTypeProperty, value); }
        }

        /// <summary>
        /// Looked up through Vendor.Get. It must resolve to an active vendor that carries the
        /// Inventory category, or the insert fails with a vendor error.
        /// </summary>
        public static readonly PropertyInfo<string> VendorCodeProperty = RegisterProperty<string>(c => c.VendorCode);
        public string VendorCode
        {
            get { return GetProperty(VendorCodeProperty); }
            set { SetProperty(VendorCodeProperty, value); }
        }

        /// <summary>
        /// Not used for the lookup; after the vendor is found it is written onto that vendor by
        /// Function.UpdateVendor.
        /// </summary>
        public static readonly PropertyInfo<string> VendorNameProperty = RegisterProperty<string>(c => c.VendorName);
        public string VendorName
        {
            get { return GetProperty(VendorNameProperty); }
            set { SetProperty(VendorNameProperty, value); }
        }

        /// <summary>
        /// Looked up together with the resolved VendorID, so the same number under a different
        /// vendor is not found.
        /// </summary>
        public static readonly PropertyInfo<string> PurchaseOrderNumberProperty = RegisterProperty<string>(c => c.PurchaseOrderNumber);
        public string PurchaseOrderNumber
        {
            get { return GetProperty(PurchaseOrderNumberProperty); }
            set { SetProperty(PurchaseOrderNumberProperty, value); }
        }

        /// <summary>
        /// Written onto the found purchase order, together with PurchaseOrderExpireDate, by
        /// Function.UpdateVendorPurchaseOrder.
        /// </summary>
        public static readonly PropertyInfo<string> PurchaseOrderDescriptionProperty = RegisterProperty<string>(c => c.PurchaseOrderDescription);
        public string PurchaseOrderDescription
        {
            get { return GetProperty(PurchaseOrderDescriptionProperty); }
            set { SetProperty(PurchaseOrderDescriptionProperty, value); }
        }

        public static readonly PropertyInfo<DateTime> PurchaseOrderExpireDateProperty = RegisterProperty<DateTime>(c => c.PurchaseOrderExpireDate);
        public DateTime PurchaseOrderExpireDate
        {
            get { return GetProperty(PurchaseOrderExpireDateProperty); }
            set { SetProperty(PurchaseOrderExpireDateProperty, value); }
        }

        public static readonly PropertyInfo<decimal> PurchaseOrderAmountProperty = RegisterProperty<decimal>(c => c.PurchaseOrderAmount);
        public decimal PurchaseOrderAmount
        {
            get { return GetProperty(PurchaseOrderAmountProperty); }
            set { SetProperty(PurchaseOrderAmountProperty, value); }
        }

        public static readonly PropertyInfo<decimal> PurchaseOrderMaxLimitProperty = RegisterProperty<decimal>(c => c.PurchaseOrderMaxLimit);
        public decimal PurchaseOrderMaxLimit
        {
            get { return GetProperty(PurchaseOrderMaxLimitProperty); }
            set { SetProperty(PurchaseOrderMaxLimitProperty, value); }
        }

        /// <summary>
        /// ValidateDate rejects a date earlier than the order line item's OrderDate. A new invoice
        /// takes this date as both ReceiveDate and InvoiceDate, and receive line items take it as
        /// well.
        /// </summary>
        public static readonly PropertyInfo<DateTime> ReceiveDateProperty = RegisterProperty<DateTime>(p => p.ReceiveDate);
        public DateTime ReceiveDate
        {
            get { return GetProperty(ReceiveDateProperty); }
            set { SetProperty(ReceiveDateProperty, value); }
        }

        /// <summary>
        /// Joined with OrderLineItem as "OrderNumber:OrderLineItem" to find the mapped local line;
        /// for example 4500 and "10" give the key "4500:10".
        /// </summary>
        public static readonly PropertyInfo<long> OrderNumberProperty = RegisterProperty<long>(c => c.OrderNumber);
        public long OrderNumber
        {
            get { return GetProperty(OrderNumberProperty); }
            set { SetProperty(OrderNumberProperty, value); }
        }

        public static readonly PropertyInfo<string> OrderLineItemProperty = RegisterProperty<string>(c => c.OrderLineItem);
        public string OrderLineItem
        {
            get { return GetProperty(OrderLineItemProperty); }
            set { SetProperty(OrderLineItemProperty, value); }
        }

        /// <summary>
        /// For a receipt it must be above zero and no more than the line's open balance. For a
        /// reversal it is the quantity taken off an existing receive line item.
        /// </summary>
        public static readonly PropertyInfo<decimal> ReceiveQtyProperty = RegisterProperty<decimal>(c => c.ReceiveQty);
        public decimal ReceiveQty
        {
            get { return GetProperty(ReceiveQtyProperty); }
            set { SetProperty(ReceiveQtyProperty, value); }
        }

        /// <summary>
        /// Must be at least 0.001 under the MinValue rule. It is multiplied by ReceiveQty into
        /// _orderTotal and compared with the current part cost to decide whether a price adjustment
        /// is made.
        /// </summary>
        public static readonly PropertyInfo<decimal> ReceiveUnitCostProperty = RegisterProperty<decimal>(c => c.ReceiveUnitCost);
        public decimal ReceiveUnitCost
        {
            get { return GetProperty(ReceiveUnitCostProperty); }
            set { SetProperty(ReceiveUnitCostProperty, value); }
        }

        /// <summary>
        /// Looked up per vendor. In a receipt, an existing invoice is reopened and its total
        /// increased; otherwise CreateInvoice makes a new one under this number.
        /// </summary>
        public static readonly PropertyInfo<string> InvoiceNumberProperty = RegisterProperty<string>(c => c.InvoiceNumber);
        public string InvoiceNumber
        {
            get { return GetProperty(InvoiceNumberProperty); }
            set { SetProperty(InvoiceNumberProperty, value); }
        }

        public static readonly PropertyInfo<string> ReceiverNameProperty = RegisterProperty<string>(c => c.ReceiverName);
        public string ReceiverName
        {
            get { return GetProperty(ReceiverNameProperty); }
            set { SetProperty(ReceiverNameProperty, value); }
        }

        /// <summary>
        /// Passed to PartNumberAndStoreroomValidationRule and read by CreatePriceAdjustment; the
        /// receive line item itself uses the PartID of the order line item.
        /// </summary>
        public static readonly PropertyInfo<int> PartIDProperty = RegisterProperty<int>(c => c.PartID);
        public int PartID
        {
            get { return GetProperty(PartIDProperty); }
            set { SetProperty(PartIDProperty, value); }
        }

        /// <summary>
        /// PartNumber and Storeroom together identify the part through PartIdentification.Get.
        /// </summary>
        public static readonly PropertyInfo<string> PartNumberProperty = RegisterProperty<string>(c => c.PartNumber);
        public string PartNumber
        {
            get { return GetProperty(PartNumberProperty); }
            set { SetProperty(PartNumberProperty, value); }
        }

        public static readonly PropertyInfo<string> StoreroomProperty = RegisterProperty<string>(c => c.Storeroom);
        public string Storeroom
        {
            get { return GetProperty(StoreroomProperty); }
            set { SetProperty(StoreroomProperty, value); }
        }

        /// <summary>
        /// PartCategory, PartDesc and Binlocation are only pushed onto the found part by
        /// Function.UpdatePart.
        /// </summary>
        public static readonly PropertyInfo<string> PartCategoryProperty = RegisterProperty<string>(c => c.PartCategory);
        public string PartCategory
        {
            get { return GetProperty(PartCategoryProperty); }
            set { SetProperty(PartCategoryProperty, value); }
        }

        public static readonly PropertyInfo<string> PartDescProperty = RegisterProperty<string>(c => c.PartDesc);
        public string PartDesc
        {
            get { return GetProperty(PartDescProperty); }
            set { SetProperty(PartDescProperty, value); }
        }

        public static readonly PropertyInfo<string> BinlocationProperty = RegisterProperty<string>(c => c.Binlocation);
        public string Binlocation
        {
            get { return GetProperty(BinlocationProperty); }
            set { SetProperty(BinlocationProperty, value); }
        }

        /// <summary>
        /// Used both in the data map lookup for the order line item and in every integration log
        /// entry this class writes.
        /// </summary>
        public static readonly PropertyInfo<int> IntegrationIDProperty = RegisterProperty<int>(c => c.IntegrationID);
        public int IntegrationID
        {
            get { return GetProperty(IntegrationIDProperty); }
            set { SetProperty(IntegrationIDProperty, value); }
        }

        /// <summary>
        /// Read here only as an input to PartNumberAndStoreroomValidationRule.
        /// </summary>
        public static readonly PropertyInfo<string> PrimaryKeyColumnNameProperty = RegisterProperty<string>(c => c.PrimaryKeyColumnName);
        public string PrimaryKeyColumnName
        {
            get { return GetProperty(PrimaryKeyColumnNameProperty); }
            set { SetProperty(PrimaryKeyColumnNameProperty, value); }
        }

        /// <summary>
        /// Replaced with an empty builder at the start of each insert. HandleValidationException
        /// appends broken-rule messages to it, and the final business error is appended before the
        /// rollback.
        /// </summary>
        public static readonly PropertyInfo<StringBuilder> ErrorMessagesProperty = RegisterProperty<StringBuilder>(c => c.ErrorMessages);
        public StringBuilder ErrorMessages
        {
            get { return GetProperty(ErrorMessagesProperty); }
            private set { SetProperty(ErrorMessagesProperty, value); }
        }

        /// <summary>
        /// Working state shared by DataPortal_Insert and its helpers. Each field is set by an
        /// earlier step and read by a later one, so a helper relies on the lookups that run before
        /// it; for example, CreateReceiveLineItem needs _order, _orderLineItemInfo and _invoice.
        /// </summary>
        private Vendor _vendor;
        private VendorPurchaseOrder _vendorPurchaseOrder;
        private Invoice _invoice;
        private Order _order;
        private ReceiveLineItem _receiveLineItem;
        private OrderLineItemInfo _orderLineItemInfo;
        private InvoiceInfo _invoiceInfo;
        /// <summary>
        /// Value of this receipt line, ReceiveQty × ReceiveUnitCost; for example 4 × 2.50 = 10.00.
        /// It becomes the total of a new invoice or is added to an existing one.
        /// </summary>
        private decimal _orderTotal;

        #endregion
        
        #region Validation Rules

        /// <summary>
        /// Registers two cross-property part and storeroom rules and a minimum unit cost of 0.001,
        /// so a zero or negative cost breaks a rule.
        /// </summary>
        protected override void AddBusinessRules()
        {
            BusinessRules.AddRule(new PartNumberAndStoreroomValidationRule(PartNumberProperty, StoreroomProperty, SapHanaPkProperty, PartIDProperty, PrimaryKeyColumnNameProperty));
            BusinessRules.AddRule(new ReceiptStoreroomValidationRule(PartNumberProperty, StoreroomProperty, BinlocationProperty, SapHanaPkProperty));
            BusinessRules.AddRule(new MinValue<decimal>(ReceiveUnitCostProperty, 0.001m, string.Format(IntegrationStringResources.PartReceiveUnitPriceValidMessage,
                IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk)));
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Business failure text for the current insert. Later checks can overwrite an earlier
        /// message, so only the last one set is reported, and any non-empty value makes
        /// DataPortal_Insert roll back.
        /// </summary>
        string _errorMessage = "";

        /// <summary>
        /// Private, so callers have to go through New() and the data portal.
        /// </summary>
        private PartsReceive() { }
        
        #endregion

        #region Data Access

        /// <summary>
        /// Creates the object through DataPortal.Create so that CSLA's create lifecycle runs.
        /// </summary>
        public static PartsReceive New()
        {
            return DataPortal.Create<PartsReceive>();
        }

        #region DataPortal Methods

        /// <summary>
        /// Runs inside one TransactionScope, so every save made by the helpers commits or rolls
        /// back together; any exception leaving this method undoes them all.
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Insert()
        {
            // Computed before the try block from the current property values; GoodsReceipt and
            // CreateInvoice both read it later.
            _orderTotal = ReceiveQty * ReceiveUnitCost;

            try
            {
                // BypassPropertyChecks lets the private ErrorMessages setter and the helpers'
                // property reads run without CSLA rule and authorization checks.
                using (BypassPropertyChecks)
                {
                    ErrorMessages = new StringBuilder();

                    // VendorID above zero means the vendor was found; the status must also equal
                    // VendorStatus.Active.
                    _vendor = Vendor.Get(this.VendorCode);

                    if (_vendor.VendorID > 0 && _vendor.VendorStatusID == (int)VendorStatus.Active)
                    {
                        // The Inventory category is matched by description, ignoring case; a
                        // vendor without it is rejected before anything is updated.
                        if (_vendor.CategoryList.Any(vendorCategory => vendorCategory.VendorCategoryDesc.Equals(IntegrationStringResources.Inventory, StringComparison.OrdinalIgnoreCase)))
                        {
                            // Update Vendor Name
                            Function.UpdateVendor(_vendor, this.VendorName);

                            // Get Vendor Purchase Order
                            _vendorPurchaseOrder = VendorPurchaseOrder.Get(this.PurchaseOrderNumber, _vendor.VendorID);

                            // PurchaseOrderID 0 means no order under this number for this vendor.
                            // The vendor name update made just before is then undone by the
                            // rollback.
                            if (_vendorPurchaseOrder.PurchaseOrderID > 0)
                            {
                                // Update Vendor Purchase Order
                                Function.UpdateVendorPurchaseOrder(_vendorPurchaseOrder, this.PurchaseOrderDescription, this.PurchaseOrderExpireDate);

                                // Get Part
                                PartIdentification part = PartIdentification.Get(this.PartNumber, this.Storeroom);

                                // PartID 0 means no part for this number and storeroom; UpdatePart
                                // is then skipped and an error is set.
                                if (part.PartID > 0)
                                {
                                    // Update Part
                                    Function.UpdatePart(part, this.PartCategory, this.PartDesc, this.Binlocation, 0, 0, false);
                                    
                                    // Get Order Line Item
                                    DataMapInfo orderLineItem = DataMapInfo.GetInfo(this.IntegrationID, IntegrationStringResources.Inventory, IntegrationStringResources.OrderLineItem, IntegrationStringResources.OrderLineItemID, null, string.Format("{0}:{1}", this.OrderNumber, this.OrderLineItem));

                                    // An empty ColumnValue means no mapping exists for the
                                    // "OrderNumber:OrderLineItem" key; otherwise it holds the
                                    // local OrderLineItemID as text.
                                    if (!string.IsNullOrEmpty(orderLineItem.ColumnValue))
                                    {
                                        //Fill Order Line Item
                                        _orderLineItemInfo = OrderLineItemInfo.GetInfo(Convert.ToInt32(orderLineItem.ColumnValue));

                                        // The mapping can exist while the line item itself is
                                        // gone, which shows up as OrderLineItemID 0.
                                        if (_orderLineItemInfo.OrderLineItemID > 0)
                                        {
                                            // Get Order
                                            _order = Order.GetOrder(_orderLineItemInfo.OrderID);

                                            // Get Invoice
                                            _invoiceInfo = InvoiceInfo.GetInvoice(this.InvoiceNumber, _vendor.VendorID);

                                            // InvoiceID 0 means this vendor has no invoice with
                                            // that number yet. GoodsReceipt then creates one, and
                                            // GoodsReceiptReversal finds no matching receive
                                            // lines.
                                            int invoiceID = _invoiceInfo.InvoiceID;

                                            // On a failed date check, ValidateDate has already
                                            // written the message into _errorMessage through the
                                            // ref parameter, so neither posting path runs.
                                            if (ValidateDate(ref _errorMessage))
                                            {
                                                // The mapped ColumnValue is converted again here to
                                                // give the order line item ID that both paths use to
                                                // list its receive line items.
                                                if (MovementType.StartsWith("101"))
                                                    GoodsReceipt(invoiceID, Convert.ToInt32(orderLineItem.ColumnValue));
                                                else
                                                    GoodsReceiptReversal(invoiceID, Convert.ToInt32(orderLineItem.ColumnValue));
                                            }
                                        }
                                        else
                                        {
                                            _errorMessage = string.Format(IntegrationStringResources.OrderLineItemNotExists,
                                                IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber);
                                        }
                                    }
                                    else
                                    {
                                        _errorMessage = string.Format(IntegrationStringResources.OrderLineItemMappingNotExists,
                                            IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem);
                                    }
                                }
                                else
                                {
                                    _errorMessage = string.Format(IntegrationStringResources.PartNotExists,
                                       IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, this.PartNumber);
                                }
                            }
                            else
                            {
                                _errorMessage = string.Format(IntegrationStringResources.PurchaseOrderNotExists,
                                    IntegrationStringResources.PR_RECEIPT_PK, this.SapHanaPk, this.PurchaseOrderNumber, this.VendorCode);
                            }
                        }
                        else
                        {
                            _errorMessage = string.Format(IntegrationStringResources.InventoryCategoryNotAssignedToVendor,
                                IntegrationStringResources.PR_RECEIPT_PK, this.SapHanaPk, this.VendorCode);
                        }
                    }
                    else
                    {
                        _errorMessage = string.Format(IntegrationStringResources.ActiveVendorNotExists,
                             IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, VendorCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // A ValidationException has already had its messages put in ErrorMessages by
                // HandleValidationException, so it is not logged again. Any other exception is
                // logged to the integration log. Both are rethrown, which also rolls the
                // transaction back.
                if (!(ex is ValidationException))
                {
                    Function.WriteIntegrationLog(this.IntegrationID, IntegrationLogLevel.Error, IntegrationLogMessageType.Session,
                        ex.ToString(), STLInventoryImportType.PartReceive.ToString());
                }
                throw;
            }

            // Reached only when no exception escaped. The vendor, purchase order and part updates
            // above were already made, so the RollbackException is what undoes them when a later
            // check fails.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                ErrorMessages.Append(_errorMessage);
                throw new RollbackException(_errorMessage);
            }
        }

        /// <summary>
        /// Posts a new receipt. It checks for a duplicate invoice, quantity and open balance, then
        /// adjusts the purchase order account, creates or extends the invoice, adds the receive
        /// line item and finally the price adjustment.
        /// </summary>
        private void GoodsReceipt(int invoiceID, int orderLineItemID)
        {
            // All receive line items already on this order line; these are used for the duplicate
            // check, the message choice and the account amount.
            ReceiveLineItemInfoList receiveLineItems = ReceiveLineItemInfoList.GetInfoList(orderLineItemID);

            // Any earlier receipt on this line under the same invoice stops the receipt at once
            // with a duplicate error.
            if (receiveLineItems.Where(r => r.InvoiceID == invoiceID).Select(n => new { n.ReceiveLineItemID }).Any())
            {
                // Duplicate invoice identified
                _errorMessage = string.Format(IntegrationStringResources.PartReceiveDuplicateInvoiceExists,
                    IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem, InvoiceNumber);
                return;
            }
            
            // This check does not return, so the balance check below still runs and can replace
            // this message.
            if (ReceiveQty <= 0)
            {
                _errorMessage = string.Format(IntegrationStringResources.PartReceiveQuantityValidMessage,
                    IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk);
            }
            // Open balance of the line; for example OrderQty 10 with 6 already received leaves 4,
            // so a ReceiveQty of 5 fails.
            decimal lineItemBalanceQty = _orderLineItemInfo.OrderQty - _orderLineItemInfo.TotalReceivedQty;
            if (ReceiveQty > lineItemBalanceQty)
            {
                // The message depends on whether earlier receipts exist: one wording for the total
                // received exceeding the order, and another for a first receipt that is already
                // too large.
                _errorMessage = receiveLineItems.Count > 0 ? string.Format(IntegrationStringResources.PartReceiveTotalQuantityGreaterThanOrderQuantityValidationMessage,
                    IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem) : string.Format(IntegrationStringResources.PartReceiveQuantityGreaterThanOrderQuantityValidationMessage,
                    IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem);
            }

            // Example for the account amount: earlier receipts worth 60 plus this 10 against a
            // line total of 90 gives −20; a positive result raises the account by that amount
            // instead.
            if (string.IsNullOrEmpty(_errorMessage))
            {
                // Calculates the diffrence between the order line item purchase order account amount before committing to database
                decimal amount = (receiveLineItems.Sum(r => (r.ReceiveQty * r.UnitPrice)) + _orderTotal) - _orderLineItemInfo.OrderLineItemTotal;

                // Increment/Decrement Order Line Item Associated Purchase Order Account if any
                if (_orderLineItemInfo.PurchaseOrderAccountID.HasValue)
                    Function.IncrementPurchaseOrderAccountAmount(_orderLineItemInfo.PurchaseOrderAccountID.Value, amount);

                // A known invoice is reopened and grows by this receipt's value; otherwise a new
                // invoice is created with _orderTotal as its total.
                if (invoiceID > 0)
                {
                    try
                    {
                        _invoice = Invoice.GetInvoice(invoiceID);
                        _invoice.TotalAmount += _orderTotal;
                        _invoice.SaveReOpenInvoice();
                    }
                    catch (ValidationException exception)
                    {
                        HandleValidationException(exception, _invoice);
                    }
                }
                else
                {
                    // CreateInvoice leaves the saved invoice in _invoice, which
                    // CreateReceiveLineItem reads for its InvoiceID.
                    CreateInvoice();
                }
                // Order matters: the invoice must exist before the receive line item refers to it,
                // and the price adjustment reads the part's cost after the receipt is posted.
                CreateReceiveLineItem();
                CreatePriceAdjustment();
            }
        }

        /// <summary>
        /// Reverses an earlier receipt. Exactly one receive line item on this order line must carry
        /// the invoice; it is then reduced for a partial reversal or deleted for a full one.
        /// </summary>
        private void GoodsReceiptReversal(int invoiceID, int orderLineItemID)
        {
            // GetInfoList runs once, while the Where/Select stays deferred, so each Any and Count
            // below filters the same fetched list again.
            var receiveLineItems = ReceiveLineItemInfoList.GetInfoList(orderLineItemID).Where(r => r.InvoiceID == invoiceID).Select(n => new { n.ReceiveLineItemID });

            // With no matching receive line for this invoice there is nothing to reverse.
            if (!receiveLineItems.Any())
            {
                _errorMessage = string.Format(IntegrationStringResources.PartReceiveInvoiceDoesNotExists,
                    IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem, InvoiceNumber);
                return;
            }
            else if (receiveLineItems.Count() > 1)
            {
                // More than one match makes the target ambiguous, so the reversal is refused.
                _errorMessage = string.Format(IntegrationStringResources.PartReceiveMultipleInvoiceExists,
                    IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem, InvoiceNumber);
                return;
            }
            else if (receiveLineItems.Count() == 1)
            {
                // FirstOrDefault is safe here because the count is exactly one.
                int receiveLineItemID = receiveLineItems.FirstOrDefault().ReceiveLineItemID;
                _receiveLineItem = ReceiveLineItem.GetReceiveLineItem(receiveLineItemID);

                // A partial reversal leaves stored qty minus ReceiveQty; for example 10 − 3 = 7.
                // That remaining quantity is checked against depleted cost layers before anything
                // is edited.
                if (_receiveLineItem.ReceiveQty > ReceiveQty)
                {
                    // Example: Extended goes from 25.00 to 17.50 after the edit, so the invoice
                    // total drops by 7.50.
                    if (TransactionHelper.ValidateDepletedLayerQtyLeft(_orderLineItemInfo.PartID, _receiveLineItem.ReceiveLineItemID, _receiveLineItem.ReceiveQty - ReceiveQty))
                    {
                        // Store amount of receive line item before committing to database
                        decimal amount = _receiveLineItem.Extended;

                        // Edit/Decrease Receive Line Item
                        EditReceiveLineItem();
                   
                        // Edit Invoice
                        EditInvoiceWithDecreaseInTotalAmount(amount - _receiveLineItem.Extended);
                    }
                    else
                    {
                        // The depleted-layer check failed, so no change is made to the receive
                        // line item or the invoice.
                        _errorMessage = string.Format(IntegrationStringResources.QuantityGreaterThanInStockMessage,
                            IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk);
                    }
                }
                else if (_receiveLineItem.ReceiveQty == ReceiveQty)
                {
                    // Store amount of receive line item before committing to database
                    decimal amount = _receiveLineItem.Extended;

                    // Delete Receive Line Item
                    DeleteReceiveLineItem();

                    // DeleteReceiveLineItem can refuse the delete by setting _errorMessage, and
                    // the invoice is then left as it was.
                    if (string.IsNullOrEmpty(_errorMessage))
                    {
                        // Other receive lines still on the invoice keep it alive with a lower
                        // total; an invoice left with none is deleted.
                        if (ReceiveLineItemInfoList.GetInfoListByInvoiceID(_receiveLineItem.InvoiceID).Any())
                        {
                            // Edit Invoice
                            EditInvoiceWithDecreaseInTotalAmount(amount);
                        }
                        else
                        {
                            // Delete Invoice 
                            DeleteInvoice();
                        }
                    }
                }
                else
                {
                    // Reversing more than was received is rejected rather than turned into an
                    // increase.
                    _errorMessage = string.Format(IntegrationStringResources.PartReceiveEditIncreaseInQuantity,
                        IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem, InvoiceNumber);
                }
            }
        }

        /// <summary>
        /// After a receipt, reprices the part when its current cost differs from ReceiveUnitCost.
        /// </summary>
        private void CreatePriceAdjustment()
        {
            decimal quantityOnHand = 0;
            decimal layerUnitCost = 0;
            decimal layerExtended = 0;
            decimal lotQuantity = 0;
            // The costing method is read from application settings as an integer and cast to the
            // enum.
            CostingMethodType costingMethod = (CostingMethodType)Convert.ToInt32(ApplicationSettingsInfo.GetInfo(ApplicationSetting.CostingMethod).Value);
            // Returns the current unit cost; quantity on hand, layer cost, layer extended and lot
            // quantity come back through out parameters.
            decimal currentCost = TransactionInfoHelper.GetCurrentPartInfo(this.PartID, costingMethod, out quantityOnHand, out layerUnitCost, out layerExtended, out lotQuantity);
            // A current cost of 0 or one equal to the receipt's cost skips the adjustment; for
            // example current 2.40 against 2.50 adjusts, and 2.50 against 2.50 does not.
            if (currentCost != 0 && currentCost != this.ReceiveUnitCost)
            {
                // The adjustment reason is looked up by its description text, so that table row
                // must exist.
                FASTER.Application.TableLookup.TLPartPriceAdjustmentReasonInfo tlPartPriceAdjustmentReasonInfo = FASTER.Application.TableLookup.TLPartPriceAdjustmentReasonInfo.GetInfo("Price adjust - SAP Goods Receipt Import");
                // Passes the current cost and the new ReceiveUnitCost, with quantity on hand and
                // layer cost given as both the old and new values, so only the price changes.
                FASTER.Business.Helper.BusinessHelper.AdjustPartPrice(new FASTER.Business.Parts.PartPriceAdjustmentCriteria(this.PartID, currentCost, quantityOnHand, layerUnitCost, this.ReceiveUnitCost, quantityOnHand, layerUnitCost, lotQuantity, tlPartPriceAdjustmentReasonInfo.PartPriceAdjustmentReasonID, string.Empty));
            }
        }

        /// <summary>
        /// Creates a new in-process invoice for this vendor and purchase order, carrying this
        /// receipt's value as its total.
        /// </summary>
        private void CreateInvoice()
        {
            try
            {
                _invoice = Invoice.NewInvoice();

                if (_invoice != null)
                {
                    _invoice.VendorID = _vendor.VendorID;
                    _invoice.CreditCardID = null;
                    _invoice.PurchaseOrderID = _vendorPurchaseOrder.PurchaseOrderID;
                    _invoice.InvoiceNumber = this.InvoiceNumber;
                    // The total is this single line's value; later receipts against the same
                    // invoice add to it in GoodsReceipt.
                    _invoice.TotalAmount = _orderTotal;
                    _invoice.ReceiveDate = this.ReceiveDate;
                    _invoice.InvoiceDate = this.ReceiveDate;
                    _invoice.PaymentTermID = null;
                    _invoice.OrderReceiveStatusID = (int)OrderReceiveStatus.InProcess;
                    _invoice.InvoiceType = InvoiceType.Invoice.ToString();

                    // Save returns the persisted object, so it is reassigned to get the InvoiceID
                    // that the receive line item uses.
                    _invoice = _invoice.Save();
                }
            }
            catch (ValidationException exception)
            {
                HandleValidationException(exception, _invoice);
            }
        }

        /// <summary>
        /// Adds the receive line item to the loaded order and saves the order, which persists the
        /// new line.
        /// </summary>
        private void CreateReceiveLineItem()
        {
            try
            {
                int? purchaseOrderAccountID = this._orderLineItemInfo.PurchaseOrderAccountID;

                // The comparison is on a nullable int, so a null account ID still passes; only an
                // account ID of exactly 0 skips the new line.
                if (purchaseOrderAccountID != 0)
                {
                    // Quantity, unit cost and ReceiveDate come from this record; the shipping, tax
                    // and other numeric arguments are passed as 0.
                    _order.OrderLineItemList.AddReceiveLineItem(_orderLineItemInfo.OrderLineItemID, _invoice.InvoiceID, string.Empty, this.ReceiveQty, this.ReceiveUnitCost, 0, 0, 0, 0, this.ReceiveDate, false, 0, purchaseOrderAccountID, 0);

                    //Other Charges
                    decimal otherCharge = 0;
                    // Sorting by ReceiveLineItemID == 0 descending puts the unsaved line first, so
                    // this picks the one just added.
                    ReceiveLineItem receiveLineItem = _order.OrderLineItemList.Where(x => x.OrderLineItemID == _orderLineItemInfo.OrderLineItemID).Select(y => y.ReceiveLineItemList).FirstOrDefault().OrderByDescending(item => item.ReceiveLineItemID == 0).FirstOrDefault();
                    // Adds qty × price plus shipping, tax and other charges to Extended; for
                    // example 4 × 2.50 with no charges adds 10.00.
                    receiveLineItem.Extended += ((receiveLineItem.ReceiveQty * receiveLineItem.UnitPrice) + receiveLineItem.Shipping + receiveLineItem.TaxCost + otherCharge);
                }

                // The order is saved even when the line was skipped, and the saved copy replaces
                // _order.
                _order = _order.Save();
            }
            catch (ValidationException exception)
            {
                HandleValidationException(exception, _order);
            }
        }

        /// <summary>
        /// Reloads the invoice of the reversed receive line item and lowers its total by the given
        /// amount.
        /// </summary>
        private void EditInvoiceWithDecreaseInTotalAmount(decimal amount)
        {
            try
            {
                _invoice = Invoice.GetInvoice(_receiveLineItem.InvoiceID);
                _invoice.TotalAmount -= amount;
                _invoice.SaveReOpenInvoice();
            }
            catch (ValidationException exception)
            {
                HandleValidationException(exception, _invoice);
            }
        }

        /// <summary>
        /// Removes the invoice of the reversed receive line item once it has no receive lines left.
        /// </summary>
        private void DeleteInvoice()
        {
            try
            {
                _invoice = Invoice.GetInvoice(_receiveLineItem.InvoiceID);
                _invoice.Delete();
                _invoice.Save();
            }
            catch (ValidationException exception)
            {
                HandleValidationException(exception, _invoice);
            }
        }

        /// <summary>
        /// Deletes the whole receive line item, but only if no inventory movement has used it and
        /// the transaction before it is not a price adjustment.
        /// </summary>
        private void DeleteReceiveLineItem()
        {
            int transactionID = 0;
            CostingMethodType costingMethod = (CostingMethodType)Convert.ToInt32(ApplicationSettingsInfo.GetInfo(ApplicationSetting.CostingMethod).Value);

            try
            {
                // The out transactionID identifies the receipt's own transaction and is used just
                // below to find the transaction before it.
                if (!ReceiveLineItem.HasMovementOccurred(_receiveLineItem.PartID, _receiveLineItem.ReceiveLineItemID, costingMethod, out transactionID))
                {
                    Transaction transaction = Transaction.GetPreviousTransaction(_receiveLineItem.PartID, transactionID);
                    // A price adjustment as the previous transaction blocks the delete, and a
                    // specific conflict message is set.
                    if (transaction.InventoryTransactionTypeID != (int)InventoryTransactionType.PriceAdjust)
                    {
                        // The delete has to know the receipt's transaction and the one before it,
                        // so both IDs are set before Delete and Save.
                        _receiveLineItem.TransactionID = transactionID;
                        _receiveLineItem.PreviousTransactionID = transaction.TransactionID;
                        _receiveLineItem.Delete();
                        _receiveLineItem.Save();
                    }
                    else
                    {
                        _errorMessage = string.Format(IntegrationStringResources.ReceiveLineItemDeleteConflictWithNewPriceForAdjustment,
                            IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem, InvoiceNumber);
                    }
                }
                else
                {
                    _errorMessage = string.Format(IntegrationStringResources.ReceiveLineItemDeleteConflict,
                        IntegrationStringResources.PR_RECEIPT_PK, SapHanaPk, OrderNumber, OrderLineItem, InvoiceNumber);
                }
            }
            catch (ValidationException exception)
            {
                HandleValidationException(exception, _receiveLineItem);
            }
         }

        /// <summary>
        /// Lowers the stored quantity by ReceiveQty, resets price and charges, and recomputes
        /// Extended. For example, 10 − 3 = 7 at 2.50 gives 17.50.
        /// </summary>
        private void EditReceiveLineItem()
        {
            decimal Shipping = 0;
            decimal Tax = 0;
            decimal OtherCharges = 0;

            try
            {
                // Must run before Extended is recomputed, which uses the reduced quantity.
                _receiveLineItem.ReceiveQty -= this.ReceiveQty;
                // The unit price is replaced with the incoming cost rather than kept from the
                // stored line.
                _receiveLineItem.UnitPrice = this.ReceiveUnitCost;
                _receiveLineItem.Shipping = Shipping;
                _receiveLineItem.AppliedTaxCost = Tax;
                _receiveLineItem.ReceiveDate = this.ReceiveDate;
                _receiveLineItem.TaxCost = Tax;
                _receiveLineItem.OtherChargeTotal = OtherCharges;
                // Extended is recomputed from scratch, so GoodsReceiptReversal can take the old
                // Extended minus this value as the invoice decrease.
                _receiveLineItem.Extended = (_receiveLineItem.UnitPrice * _receiveLineItem.ReceiveQty) + _receiveLineItem.TaxCost + _receiveLineItem.Shipping + OtherCharges;
                _receiveLineItem = _receiveLineItem.Save();
            }
            catch (ValidationException exception)
            {
                HandleValidationException(exception, _receiveLineItem);
            }
        }

        /// <summary>
        /// Fails only when ReceiveDate is strictly before the order date; the same day passes.
        /// </summary>
        private bool ValidateDate(ref string strError)
        {
            if (this.ReceiveDate < _orderLineItemInfo.OrderDate)
            {
                strError = string.Format(IntegrationStringResources.PartReceiveOrderDateValidMessage,
                    IntegrationStringResources.PR_RECEIPT_PK, this.SapHanaPk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Never returns normally; every path ends in a throw that reaches DataPortal_Insert's
        /// catch and rolls the transaction back.
        /// </summary>
        private void HandleValidationException(ValidationException exception, Csla.Core.BusinessBase businessObject)
        {
            // Broken rules on the object that failed to save are copied into ErrorMessages, and a
            // new ValidationException is raised with that text and the original exception inside.
            if (businessObject != null && businessObject.BrokenRulesCollection.Count > 0)
            {
                this.ErrorMessages.Append(Function.GetValidationMessages(businessObject));
                if (!string.IsNullOrWhiteSpace(ErrorMessages.ToString()))
                {
                    throw new ValidationException(ErrorMessages.ToString(), exception);
                }
            }
            else
            {
                // Without broken rules there is nothing to add to ErrorMessages, so the message is
                // written to the integration log instead.
                Function.WriteIntegrationLog(this.IntegrationID, IntegrationLogLevel.Error, IntegrationLogMessageType.Session, exception.Message, STLInventoryImportType.PartReceive.ToString());
            }

            // Reached when there were no broken rules, or when the collected text was blank, and
            // rethrows the original exception.
            throw exception;
        }

        #endregion

        #endregion
    }
}
