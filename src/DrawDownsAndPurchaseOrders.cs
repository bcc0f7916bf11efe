/*
 * Applies one row of an SAP draw-down and purchase order feed to vendors, vendor purchase orders,
 * parts and orders, all inside one transaction. A caller gets an instance from New, fills the
 * properties, and saves it. The CSLA data portal then runs DataPortal_Insert, which uses
 * DeleteFlag to choose between OrderReversal and OrderImport. Both steps look up the vendor,
 * purchase order and part by their codes. They then use data maps keyed by
 * "SapOrderNumber:SapOrderLineItem" and by SapOrderNumber to find the matching order and order
 * line. The private fields carry the loaded entities from step to step, and any rejected row ends
 * in a RollbackException with a formatted message.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Csla;
using Csla.Rules;
using FASTER.Application.Common;
using FASTER.BusinessInfo.Integration;
using FASTER.BusinessInfo.Part;
using FASTER.Business.Part;
using FASTER.Business.Vendor;
using SAP.Inventory.Application;
using SAP.Inventory.Application.Enumeration;

namespace SAP.Inventory.Business
{
    /// <summary>
    /// Marked serializable so the CSLA data portal can move the object between client and server.
    /// </summary>
    [Serializable]
    public class DrawDownsAndPurchaseOrders : BusinessBase<DrawDownsAndPurchaseOrders>
    {
        /// <summary>
        /// Holds the order being built or changed; AddOrder and AddOrderLineItem replace it with
        /// the instance returned by Save or GetOrder.
        /// </summary>
        private Order _order;
        /// <summary>
        /// Set by OrderImport or OrderReversal before AddOrder runs, because AddOrder copies its
        /// PurchaseOrderID and VendorID.
        /// </summary>
        private VendorPurchaseOrder _vendorPurchaseOrder;
        private OrderLineItem _orderLineItem;
        /// <summary>
        /// The vendor resolved from VendorCode; OrderImport may replace it with a newly added
        /// vendor.
        /// </summary>
        private Vendor _vendor;
        /// <summary>
        /// Resolved in OrderImport before AddOrderLineItem runs, which reads its PartID,
        /// VendorPartID and VendorPartNumber.
        /// </summary>
        private VendorPart _vendorPart;

        #region Business Properties

        /// <summary>
        /// Identifies the source row; every rollback message pairs it with PrimaryKeyColumnName,
        /// and the storeroom rule also receives it.
        /// </summary>
        public static readonly PropertyInfo<String> SapHanaPkProperty = RegisterProperty<String>(c => c.SapHanaPk);
        public String SapHanaPk
        {
            get { return GetProperty(SapHanaPkProperty); }
            set { SetProperty(SapHanaPkProperty, value); }
        }

        public static readonly PropertyInfo<String> PartNumberProperty = RegisterProperty<String>(c => c.PartNumber);
        public String PartNumber
        {
            get { return GetProperty(PartNumberProperty); }
            set { SetProperty(PartNumberProperty, value); }
        }

        public static readonly PropertyInfo<String> StoreroomProperty = RegisterProperty<String>(c => c.Storeroom);
        public String Storeroom
        {
            get { return GetProperty(StoreroomProperty); }
            set { SetProperty(StoreroomProperty, value); }
        }

        public static readonly PropertyInfo<String> BinLocationProperty = RegisterProperty<String>(c => c.BinLocation);
        public String BinLocation
        {
            get { return GetProperty(BinLocationProperty); }
            set { SetProperty(BinLocationProperty, value); }
        }

        /// <summary>
        /// Paired with SapOrderLineItem to form the line-level data map key, for example 4500012345
        /// and "10" give "4500012345:10". Its string form alone is the order-level key.
        /// </summary>
        public static readonly PropertyInfo<Int64> SapOrderNumberProperty = RegisterProperty<Int64>(c => c.SapOrderNumber);
        public Int64 SapOrderNumber
        {
            get { return GetProperty(SapOrderNumberProperty); }
            set { SetProperty(SapOrderNumberProperty, value); }
        }

        public static readonly PropertyInfo<String> PurchaseOrderNumberProperty = RegisterProperty<String>(c => c.PurchaseOrderNumber);
        public String PurchaseOrderNumber
        {
            get { return GetProperty(PurchaseOrderNumberProperty); }
            set { SetProperty(PurchaseOrderNumberProperty, value); }
        }

        public static readonly PropertyInfo<String> SapOrderLineItemProperty = RegisterProperty<String>(c => c.SapOrderLineItem);
        public String SapOrderLineItem
        {
            get { return GetProperty(SapOrderLineItemProperty); }
            set { SetProperty(SapOrderLineItemProperty, value); }
        }

        public static readonly PropertyInfo<String> VendorCodeProperty = RegisterProperty<String>(c => c.VendorCode);
        public String VendorCode
        {
            get { return GetProperty(VendorCodeProperty); }
            set { SetProperty(VendorCodeProperty, value); }
        }

        public static readonly PropertyInfo<String> VendorNameProperty = RegisterProperty<String>(c => c.VendorName);
        public String VendorName
        {
            get { return GetProperty(VendorNameProperty); }
            set { SetProperty(VendorNameProperty, value); }
        }

        /// <summary>
        /// When true the insert reverses a previously imported line instead of importing or
        /// updating it.
        /// </summary>
        public static readonly PropertyInfo<Boolean> DeleteFlagProperty = RegisterProperty<Boolean>(c => c.DeleteFlag);
        public Boolean DeleteFlag
        {
            get { return GetProperty(DeleteFlagProperty); }
            set { SetProperty(DeleteFlagProperty, value); }
        }

        /// <summary>
        /// Passed to AddPurchaseOrder and UpdateVendorPurchaseOrder, so an existing purchase order
        /// takes the row's expiration date.
        /// </summary>
        public static readonly PropertyInfo<DateTime> ExpirationDateProperty = RegisterProperty<DateTime>(c => c.ExpirationDate);
        public DateTime ExpirationDate
        {
            get { return GetProperty(ExpirationDateProperty); }
            set { SetProperty(ExpirationDateProperty, value); }
        }

        public static readonly PropertyInfo<String> PurchaseOrderDescProperty = RegisterProperty<String>(c => c.PurchaseOrderDesc);
        public String PurchaseOrderDesc
        {
            get { return GetProperty(PurchaseOrderDescProperty); }
            set { SetProperty(PurchaseOrderDescProperty, value); }
        }

        /// <summary>
        /// Used as both the order date and the delivery date of a new order, and as the line item's
        /// date.
        /// </summary>
        public static readonly PropertyInfo<DateTime> OrderDateProperty = RegisterProperty<DateTime>(c => c.OrderDate);
        public DateTime OrderDate
        {
            get { return GetProperty(OrderDateProperty); }
            set { SetProperty(OrderDateProperty, value); }
        }

        public static readonly PropertyInfo<String> PartCategoryProperty = RegisterProperty<String>(c => c.PartCategory);
        public String PartCategory
        {
            get { return GetProperty(PartCategoryProperty); }
            set { SetProperty(PartCategoryProperty, value); }
        }

        public static readonly PropertyInfo<String> PartDescProperty = RegisterProperty<String>(c => c.PartDesc);
        public String PartDesc
        {
            get { return GetProperty(PartDescProperty); }
            set { SetProperty(PartDescProperty, value); }
        }

        /// <summary>
        /// Multiplied by OrderUnitCost to get the line amount charged to the purchase order
        /// account, for example 5 × 12.50 = 62.50.
        /// </summary>
        public static readonly PropertyInfo<Decimal> OrderQtyProperty = RegisterProperty<Decimal>(c => c.OrderQty);
        public Decimal OrderQty
        {
            get { return GetProperty(OrderQtyProperty); }
            set { SetProperty(OrderQtyProperty, value); }
        }

        public static readonly PropertyInfo<Decimal> OrderUnitCostProperty = RegisterProperty<Decimal>(c => c.OrderUnitCost);
        public Decimal OrderUnitCost
        {
            get { return GetProperty(OrderUnitCostProperty); }
            set { SetProperty(OrderUnitCostProperty, value); }
        }

        public static readonly PropertyInfo<Decimal> ReorderPointProperty = RegisterProperty<Decimal>(c => c.ReorderPoint);
        public Decimal ReorderPoint
        {
            get { return GetProperty(ReorderPointProperty); }
            set { SetProperty(ReorderPointProperty, value); }
        }

        public static readonly PropertyInfo<Decimal> MaxLevelProperty = RegisterProperty<Decimal>(c => c.MaxLevel);
        public Decimal MaxLevel
        {
            get { return GetProperty(MaxLevelProperty); }
            set { SetProperty(MaxLevelProperty, value); }
        }

        /// <summary>
        /// Replaced with an empty builder at the start of every insert, so text never carries over
        /// from one save to the next.
        /// </summary>
        public static readonly PropertyInfo<StringBuilder> ErrorMessagesProperty = RegisterProperty<StringBuilder>(c => c.ErrorMessages);
        public StringBuilder ErrorMessages
        {
            get { return GetProperty(ErrorMessagesProperty); }
            private set { SetProperty(ErrorMessagesProperty, value); }
        }

        /// <summary>
        /// Supplies the integration id, the ordering user, the tax code, the shipping location, the
        /// unit and item-type values for new parts, and the country and state for new vendors.
        /// </summary>
        private static readonly PropertyInfo<ImportConfiguration> ImportConfigurationProperty = RegisterProperty<ImportConfiguration>(c => c.ImportConfiguration);
        public ImportConfiguration ImportConfiguration
        {
            get { return GetProperty(ImportConfigurationProperty); }
            set { SetProperty(ImportConfigurationProperty, value); }
        }

        /// <summary>
        /// Only used in messages, to name the source column that SapHanaPk belongs to.
        /// </summary>
        public static readonly PropertyInfo<String> PrimaryKeyColumnNameProperty = RegisterProperty<String>(c => c.PrimaryKeyColumnName);
        public String PrimaryKeyColumnName
        {
            get { return GetProperty(PrimaryKeyColumnNameProperty); }
            set { SetProperty(PrimaryKeyColumnNameProperty, value); }
        }
        #endregion

        #region Business Rules

        /// <summary>
        /// The storeroom rule is given SapHanaPk and PrimaryKeyColumnName as well as Storeroom, so
        /// its message can identify the row.
        /// </summary>
        protected override void AddBusinessRules()
        {
            BusinessRules.AddRule(new StoreroomValidationRule(StoreroomProperty, SapHanaPkProperty, PrimaryKeyColumnNameProperty));
        }
        #endregion

        #region Root Object Factory Methods

        /// <summary>
        /// Kept private so instances only come through the data portal, which CSLA needs in order
        /// to build the object.
        /// </summary>
        private DrawDownsAndPurchaseOrders() { /* Require use of factory method */ }

        /// <summary>
        /// DataPortal.Create returns a new object, so a later Save is routed to DataPortal_Insert.
        /// </summary>
        public static DrawDownsAndPurchaseOrders New()
        {
            return DataPortal.Create<DrawDownsAndPurchaseOrders>();
        }

        #endregion // Root Object Factory Methods

        #region Root Object Data Access

        /// <summary>
        /// The insert runs inside a TransactionScope, so any exception that leaves the method keeps
        /// the scope from completing. Work enlisted in it, such as a vendor or part added before a
        /// later check fails, is rolled back with the rest.
        /// </summary>
        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Insert()
        {
            try
            {
                // The private ErrorMessages setter is called under BypassPropertyChecks, so the
                // assignment runs no authorization or rule checks.
                using (BypassPropertyChecks)
                {
                    ErrorMessages = new StringBuilder();
                    // Only one path runs per row. A reversal never creates anything, and an import
                    // never removes lines.
                    if (DeleteFlag)
                    {
                        OrderReversal();
                    }
                    else
                    {
                        OrderImport();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors other than ValidationException are written to the integration log against
                // this import type. Every error is rethrown, so the transaction rolls back.
                if (!(ex is ValidationException))
                {
                    // ImportConfiguration is read here, so it must be set before Save for the log
                    // entry to be written.
                    Function.WriteIntegrationLog(ImportConfiguration.IntegrationID, IntegrationLogLevel.Log, IntegrationLogMessageType.Error, ex.Message, STLInventoryImportType.DrawDownsAndPO.ToString(), "");
                }
                throw;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a new order from _vendorPurchaseOrder, which must already be set. It uses the
        /// configured user, tax code and shipping location, and assigns the delivery and receive
        /// status ids as fixed literals.
        /// </summary>
        private void AddOrder()
        {
            _order = Order.NewOrder();
            _order.PurchaseOrderID = _vendorPurchaseOrder.PurchaseOrderID;
            _order.VendorID = _vendorPurchaseOrder.VendorID;
            _order.DeliveryDate = OrderDate;
            _order.OrderDate = OrderDate;
            _order.OrderedByUserID = ImportConfiguration.FasterUserID;
            _order.TaxCodeID = ImportConfiguration.TaxCode;
            _order.ShippingLocationID = ImportConfiguration.ShippingLocation;
            _order.OrderDeliveryStatusID = 4;
            _order.OrderReceiveStatusID = 1;
            // CSLA Save returns a new instance carrying the generated OrderID. The reassignment is
            // needed because OrderImport maps that id to SapOrderNumber right after this call.
            _order = _order.Save();
        }

        /// <summary>
        /// Adds the row as a line on _order, charging it to the integration account of the order's
        /// purchase order. The flag decides whether that account's amount is raised by the line
        /// amount.
        /// </summary>
        private void AddOrderLineItem(Boolean incrementPOAmount)
        {
            Int32 purchaseOrderAccountID = Function.GetIntegrationPurchaseOrderAccount(_order.PurchaseOrderID.Value);

            // A zero id means no integration account exists for the purchase order, so the row is
            // rejected before anything is added.
            if (purchaseOrderAccountID == 0)
            {
                throw new RollbackException(String.Format(IntegrationStringResources.PurchaseOrderAccountMessage, PrimaryKeyColumnName, SapHanaPk, PurchaseOrderNumber));
            }

            // A purchase order created by this row was already given OrderQty × OrderUnitCost as
            // its amount, so only an existing one is raised. For example, 4 × 25 adds 100.
            if (incrementPOAmount)
            {
                Function.IncrementPurchaseOrderAccountAmount(purchaseOrderAccountID, OrderQty * OrderUnitCost);
            }

            // Reloads the order by id, so the line is added to a freshly fetched copy whether
            // _order came from AddOrder or from a mapped lookup.
            _order = Order.GetOrder(_order.OrderID, false);

            // The line's comment text records the SAP order number and line, and the line takes
            // the row's storeroom, quantity, unit cost, order date and the account found above.
            _order.AddOrderLineItem(_vendorPart.PartID,
                                        ImportConfiguration.UnitOfOrder,
                                        _vendorPart.VendorPartID,
                                        String.Format(IntegrationStringResources.DrawDownsAndPO_OrderLineItemComment, SapOrderNumber, SapOrderLineItem),
                                        Storeroom,
                                        OrderQty,
                                        OrderUnitCost,
                                        decimal.Zero,
                                        decimal.Zero,
                                        decimal.Zero,
                                        OrderDate,
                                        purchaseOrderAccountID,
                                        null,
                                        decimal.Zero,
                                        _vendorPart.VendorPartNumber);

            // The saved instance is kept because OrderImport reads its line list to find the id of
            // the line just added.
            _order = _order.Save();
        }

        /// <summary>
        /// Reverses an imported line by working through a chain of checks. The first failure sets
        /// validationMessage and ends the chain, and a set message becomes a RollbackException at
        /// the end. The vendor, purchase order and part are updated with the row's values before
        /// the line itself is changed.
        /// </summary>
        private void OrderReversal()
        {
            String validationMessage = "";

            DataMapInfo orderLineItemDataMapInfo = DataMapInfo.GetInfo(ImportConfiguration.IntegrationID,
                                                                       IntegrationStringResources.Inventory,
                                                                       IntegrationStringResources.OrderLineItem,
                                                                       IntegrationStringResources.OrderLineItemID,
                                                                       null,
                                                                       String.Format("{0}:{1}", SapOrderNumber, SapOrderLineItem));

            // An empty mapped value means this SAP order line was never imported, so nothing can
            // be reversed.
            if (String.IsNullOrEmpty(orderLineItemDataMapInfo.ColumnValue))
            {
                validationMessage = String.Format(IntegrationStringResources.OrderLineItemMappingNotExists, PrimaryKeyColumnName, SapHanaPk, SapOrderNumber, SapOrderLineItem);
            }
            else
            {
                // The mapped value is the order line item id as text.
                OrderLineItemInfo orderLineItemInfo = OrderLineItemInfo.GetInfo(Convert.ToInt32(orderLineItemDataMapInfo.ColumnValue), false, false);

                // A non-positive OrderID means the mapped line no longer exists.
                if (orderLineItemInfo.OrderID > 0)
                {
                    // A reversal needs an existing vendor; unlike the import path, it never adds
                    // one.
                    _vendor = Vendor.Get(VendorCode);

                    // Reversal needs an existing active vendor that has the Inventory category.
                    // Unlike the import, it never creates a vendor.
                    if (_vendor.VendorID > 0 && _vendor.VendorStatusID == (int)VendorStatus.Active)
                    {
                        if (_vendor.CategoryList.Any(vendorCategory => vendorCategory.VendorCategoryDesc.Equals(IntegrationStringResources.Inventory, StringComparison.OrdinalIgnoreCase)))
                        {
                            // These updates stay only if the row finishes without a message,
                            // because a later message throws and rolls the transaction back.
                            Function.UpdateVendor(_vendor, VendorName);

                            _vendorPurchaseOrder = VendorPurchaseOrder.Get(PurchaseOrderNumber, _vendor.VendorID);

                            if (_vendorPurchaseOrder.PurchaseOrderID > 0)
                            {
                                Function.UpdateVendorPurchaseOrder(_vendorPurchaseOrder, PurchaseOrderDesc, ExpirationDate);

                                PartIdentification partIdentification = PartIdentification.Get(PartNumber, Storeroom);

                                if (partIdentification.PartID > 0)
                                {
                                    Function.UpdatePart(partIdentification, PartCategory, PartDesc, BinLocation, MaxLevel, ReorderPoint, true);

                                    _order = Order.GetOrder(orderLineItemInfo.OrderID, false);

                                    // First throws if the order no longer holds the mapped line,
                                    // and that error is logged by DataPortal_Insert.
                                    _orderLineItem = _order.OrderLineItemList.First(s => s.OrderLineItemID == orderLineItemInfo.OrderLineItemID);

                                    // With nothing received the line can be removed completely,
                                    // and its data map row is deleted so a later import of the
                                    // same key adds a new line.
                                    if (orderLineItemInfo.ReceiveQty == 0)
                                    {
                                        Function.DeleteDataMap(orderLineItemDataMapInfo.DatamapID);

                                        _order.RemoveOrderLineItem(_orderLineItem.OrderLineItemID);

                                        // If that was the order's last line, the order-level map
                                        // for SapOrderNumber is also removed and the order is
                                        // marked for deletion. The Save below then carries out the
                                        // delete.
                                        if (_order.OrderLineItemList.Count == 0)
                                        {
                                            Function.DeleteDataMap(DataMapInfo.GetInfo(ImportConfiguration.IntegrationID,
                                                                                   IntegrationStringResources.Inventory,
                                                                                   IntegrationStringResources.Order,
                                                                                   IntegrationStringResources.OrderID,
                                                                                   null,
                                                                                   SapOrderNumber.ToString()).DatamapID);
                                            _order.Delete();
                                        }
                                    }
                                    else if(_orderLineItem.OrderQty > orderLineItemInfo.ReceiveQty)
                                    {
                                        //Zero out the shipping values
                                        _orderLineItem.Shipping = decimal.Zero;
                                        // Shipping and tax are cleared along with the quantity
                                        // cut.
                                        _orderLineItem.TaxCost = decimal.Zero;
                                        _orderLineItem.OrderQty = orderLineItemInfo.ReceiveQty;
                                    }
                                    else if(orderLineItemInfo.ReceiveQty == _orderLineItem.OrderQty)
                                    {
                                        validationMessage = String.Format(IntegrationStringResources.DrawDownsAndPO_CannotDeleteFullReceipt, SapHanaPk);
                                    }

                                    // Saves the removal or reduction only when no check set a
                                    // message.
                                    if (String.IsNullOrEmpty(validationMessage))
                                    {
                                        _order.Save();
                                    }
                                }
                                else
                                {
                                    validationMessage = String.Format(IntegrationStringResources.PartNotExists, PrimaryKeyColumnName, SapHanaPk, PartNumber);
                                }
                            }
                            else
                            {
                                validationMessage = String.Format(IntegrationStringResources.PurchaseOrderNotExists, PrimaryKeyColumnName, SapHanaPk, PurchaseOrderNumber, VendorCode);
                            }
                        }
                        else
                        {
                            validationMessage = String.Format(IntegrationStringResources.InventoryCategoryNotAssignedToVendor, PrimaryKeyColumnName, SapHanaPk, VendorCode);
                        }
                    }
                    else
                    {
                        validationMessage = String.Format(IntegrationStringResources.ActiveVendorNotExists, PrimaryKeyColumnName, SapHanaPk, VendorCode);
                    }
                }
                else
                {
                    validationMessage = String.Format(IntegrationStringResources.MappedOrderLineNotExists, PrimaryKeyColumnName, SapHanaPk, SapOrderLineItem);
                }
            }

            // Throwing here makes the TransactionScope undo the vendor, purchase order and part
            // updates made earlier in this method.
            if (!String.IsNullOrEmpty(validationMessage))
            {
                throw new RollbackException(validationMessage);
            }
        }

        /// <summary>
        /// Imports or updates one line. It resolves the vendor, purchase order, part category, part
        /// and vendor part in that order, then uses the line-level data map to decide between
        /// adding a new line and changing the mapped one.
        /// </summary>
        private void OrderImport()
        {
            // Records whether the purchase order was created here with the line amount, so
            // AddOrderLineItem does not add that amount a second time.
            bool newPurchaseOrder = false;
            _vendor = Vendor.Get(VendorCode);

            // An unknown vendor code creates a new vendor. A known vendor must be active and have
            // the Inventory category, or the row rolls back.
            if (_vendor.VendorID == 0)
            {
                _vendor = Function.AddVendor(VendorCode, VendorName, ImportConfiguration.VendorCountry, ImportConfiguration.VendorState);
            }
            else if (_vendor.VendorStatusID == (int)VendorStatus.Active)
            {
                if (_vendor.CategoryList.Any(vendorCategory => vendorCategory.VendorCategoryDesc.Equals(IntegrationStringResources.Inventory, StringComparison.OrdinalIgnoreCase)))
                {
                    Function.UpdateVendor(_vendor, VendorName);
                }
                else
                {
                    throw new RollbackException(String.Format(IntegrationStringResources.InventoryCategoryNotAssignedToVendor, PrimaryKeyColumnName, SapHanaPk, VendorCode));
                }
            }
            else
            {
                throw new RollbackException(String.Format(IntegrationStringResources.VendorNotActive, PrimaryKeyColumnName, SapHanaPk, VendorCode));
            }

            // Purchase orders are looked up by number within the resolved vendor, so the same
            // number under another vendor is a different order.
            _vendorPurchaseOrder = VendorPurchaseOrder.Get(PurchaseOrderNumber, _vendor.VendorID);

            if (_vendorPurchaseOrder.PurchaseOrderID == 0)
            {
                // A new purchase order starts with this line's amount, OrderQty × OrderUnitCost.
                _vendorPurchaseOrder = Function.AddPurchaseOrder(_vendor.VendorID, PurchaseOrderNumber, ExpirationDate, PurchaseOrderDesc, OrderQty * OrderUnitCost);
                newPurchaseOrder = true;
            }
            else
            {
                Function.UpdateVendorPurchaseOrder(_vendorPurchaseOrder, PurchaseOrderDesc, ExpirationDate);
            }

            // Runs before AddPart and UpdatePart so the category they assign exists.
            Function.AddMissingPartCategory(PartCategory);

            PartIdentification partIdentification = PartIdentification.Get(PartNumber, Storeroom);
            // Stays null when the part already exists. Each later use picks
            // partIdentification.PartID when it is positive and part.PartID otherwise.
            Part part = null;

            if (partIdentification.PartID == 0)
            {
                part = Function.AddPart(Storeroom, PartNumber, PartDesc, ImportConfiguration.UnitOfOrder, ImportConfiguration.UnitOfIssue, ImportConfiguration.UnitMultiplier, ImportConfiguration.ItemTypeID, PartCategory, BinLocation, MaxLevel, ReorderPoint);
            }
            else
            {
                Function.UpdatePart(partIdentification, PartCategory, PartDesc, BinLocation, MaxLevel, ReorderPoint, true);
            }

            // The vendor part link is keyed by vendor, part number and resolved part id, and a
            // missing link is added so the order line has a VendorPartID.
            Int32 vendorPartID = VendorPart.CheckVendorPartExists(_vendor.VendorID, PartNumber, partIdentification.PartID > 0 ? partIdentification.PartID : part.PartID);

            if (vendorPartID == 0)
            {
                _vendorPart = Function.AddVendorItem(_vendor.VendorID, PartNumber, partIdentification.PartID > 0 ? partIdentification.PartID : part.PartID);
            }
            else
            {
                _vendorPart = VendorPart.Get(vendorPartID);
            }

            // Uses the same "SapOrderNumber:SapOrderLineItem" key that OrderReversal uses, so a
            // reversal finds lines mapped here.
            DataMapInfo orderLineItemDataMapInfo = DataMapInfo.GetInfo(ImportConfiguration.IntegrationID,
                                                                       IntegrationStringResources.Inventory,
                                                                       IntegrationStringResources.OrderLineItem,
                                                                       IntegrationStringResources.OrderLineItemID,
                                                                       null,
                                                                       String.Format("{0}:{1}", SapOrderNumber, SapOrderLineItem));

            // An unmapped line is added as new. Its order is either reused through the order-level
            // map or created, so every line of one SAP order lands on the same order.
            if (String.IsNullOrEmpty(orderLineItemDataMapInfo.ColumnValue))
            {
                DataMapInfo orderDataMapInfo = DataMapInfo.GetInfo(ImportConfiguration.IntegrationID,
                                                                   IntegrationStringResources.Inventory,
                                                                   IntegrationStringResources.Order,
                                                                   IntegrationStringResources.OrderID,
                                                                   null,
                                                                   SapOrderNumber.ToString());

                // The first line of an SAP order creates the order and maps its id to
                // SapOrderNumber for later lines.
                if (String.IsNullOrEmpty(orderDataMapInfo.ColumnValue))
                {
                    AddOrder();
                    Function.AddDataMap(ImportConfiguration.IntegrationID,
                                        IntegrationStringResources.Inventory,
                                        IntegrationStringResources.Order,
                                        IntegrationStringResources.OrderID,
                                        _order.OrderID.ToString(),
                                        SapOrderNumber.ToString());
                }
                else
                {
                    // A mapped order that loads with OrderID 0 no longer exists, and the row is
                    // rejected.
                    _order = Order.GetOrder(Convert.ToInt32(orderDataMapInfo.ColumnValue), false);

                    if (_order.OrderID == 0)
                    {
                        throw new RollbackException(String.Format(IntegrationStringResources.MappedOrderNotExists, PrimaryKeyColumnName, SapHanaPk, SapOrderNumber));
                    }
                }

                // Raises the account amount only when the purchase order already existed before
                // this row.
                AddOrderLineItem(!newPurchaseOrder);

                // Takes the highest OrderLineItemID in the saved order as the line just added.
                // String.Concat builds the same "number:line" key as the lookup above.
                Function.AddDataMap(ImportConfiguration.IntegrationID,
                                    IntegrationStringResources.Inventory,
                                    IntegrationStringResources.OrderLineItem,
                                    IntegrationStringResources.OrderLineItemID,
                                    _order.OrderLineItemList.OrderByDescending(c => c.OrderLineItemID).First().OrderLineItemID.ToString(),
                                    String.Concat(SapOrderNumber, ":", SapOrderLineItem));
            }
            else
            {
                // A mapped line is updated in place with the row's part, vendor part, quantity and
                // cost.
                OrderLineItemInfo orderLineItemInfo = OrderLineItemInfo.GetInfo(Convert.ToInt32(orderLineItemDataMapInfo.ColumnValue), false, false);

                if (orderLineItemInfo.OrderID > 0)
                {
                    _order = Order.GetOrder(orderLineItemInfo.OrderID, false);

                    // If the loaded order has OrderID 0, the row ends here with no change and no
                    // error.
                    if (_order.OrderID > 0)
                    {
                        _orderLineItem = _order.OrderLineItemList.First(s => s.OrderLineItemID == orderLineItemInfo.OrderLineItemID);

                        _orderLineItem.PartID = partIdentification.PartID > 0 ? partIdentification.PartID : part.PartID;
                        _orderLineItem.VendorPartID = _vendorPart.VendorPartID;

                        // Adjusts the account by the difference between the new and old line
                        // amounts. For example, new 6 × 10 against old 5 × 10 adds 10, and a lower
                        // amount gives a negative change.
                        Decimal purchaseOrderAccountAmount = (OrderQty * OrderUnitCost) - (_orderLineItem.OrderQty * _orderLineItem.UnitPrice);
                        Function.IncrementPurchaseOrderAccountAmount(_orderLineItem.PurchaseOrderAccountID.Value, purchaseOrderAccountAmount);

                        // The quantity may not drop below what has been received; for example,
                        // received 4 with a new quantity of 3 rolls back, which also undoes the
                        // account change above.
                        if (OrderQty >= orderLineItemInfo.ReceiveQty)
                        {
                            _orderLineItem.OrderQty = OrderQty;
                            _orderLineItem.UnitPrice = OrderUnitCost;

                            //Zero out the shipping values
                            _orderLineItem.Shipping = decimal.Zero;
                            _orderLineItem.TaxCost = decimal.Zero;
                        }
                        else
                        {
                            throw new RollbackException(String.Format(IntegrationStringResources.DrawDownsAndPO_CannotReduceOrderQuantity, SapHanaPk));
                        }

                        // Saves the line changes together with the part and vendor part rebinding.
                        _order.Save();
                    }
                }
                else
                {
                    // A mapping whose line no longer resolves to an order is rejected.
                    throw new RollbackException(String.Format(IntegrationStringResources.OrderLineItemMappingNotExists, PrimaryKeyColumnName, SapHanaPk, SapOrderNumber, SapOrderLineItem));
                }
            }
        }
        #endregion
    }
}
