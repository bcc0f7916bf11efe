/*
 * Holds the static helpers that the import business objects call to check a record's storeroom and
 * part, write the integration log, and create or update host vendors, purchase orders with their
 * accounts, part categories, parts, vendor parts and data maps. The checks return an empty string
 * when the record passes and a formatted message when it fails, so a caller tests the result with
 * string.IsNullOrEmpty and reports the text. Each add or update method sets the fields on a host
 * business object and saves it before returning. The log writer is the one method that suppresses
 * the ambient transaction.
 */
using System;
using System.Linq;
using System.Transactions;
using FASTER.Application.TableLookup;
using FASTER.Business.Integration;
using FASTER.Business.Part;
using FASTER.Business.Vendor;
using FASTER.Business.Vendor.PurchaseOrderAccount;
using FASTER.BusinessInfo.Part;
using SAP.Inventory.Application.Enumeration;

namespace SAP.Inventory.Application
{
    /// <summary>
    /// The checks and host updates that the import business objects share.
    /// </summary>
    public static class Function
    {
        #region Validation

        /// <summary>
        /// The object's broken rule texts, one a line.
        /// </summary>
        public static string GetValidationMessages(Csla.Core.BusinessBase businessObject)
        {
            // Joins the descriptions of the broken rules with the platform newline; an object with
            // no broken rules gives an empty string.
            return string.Join(Environment.NewLine, businessObject.BrokenRulesCollection.Select(rule => rule.Description));
        }

        /// <summary>
        /// Returns "" when the storeroom exists, else the message for the record.
        /// </summary>
        public static string IsStoreRoomRecordValid(string storeroom, string primaryKey, string keyColumnName)
        {
            // Any StoreroomID not above 0 counts as missing; with storeroom B1 missing, key column
            // PR_RECEIPT_PK and key 42, the result reads "PR_RECEIPT_PK 42: storeroom B1 does not
            // exist."
            if (TLStoreroomInfo.GetInfo(storeroom, false).StoreroomID > 0)
                return string.Empty;
            return string.Format(IntegrationStringResources.StoreroomNotExistsMessage, keyColumnName, primaryKey, storeroom);
        }

        /// <summary>
        /// Returns "" when the storeroom exists and, if checkPart is set, the part is in it; else
        /// the message for the record. partID is the part's ID, or 0.
        /// </summary>
        public static string IsStoreRoomAndPartRecordValid(string partNumber, string storeroom, string primaryKey, string keyColumnName, ref int partID, bool checkPart)
        {
            // The storeroom is checked first; when it fails, no part lookup runs and partID keeps
            // the value the caller passed in.
            string result = IsStoreRoomRecordValid(storeroom, primaryKey, keyColumnName);
            if (!string.IsNullOrEmpty(result))
                return result;

            // partID is written whether or not checkPart is set, so a caller passing false still
            // learns the part's ID, with 0 read as not found, and gets no message.
            partID = PartInfo.GetPartID(partNumber, storeroom);
            if (partID == 0 && checkPart)
                return string.Format(IntegrationStringResources.ItemNumberNotInStoreroomMessage, keyColumnName, primaryKey, partNumber, storeroom);
            return string.Empty;
        }

        #endregion

        #region Integration log

        /// <summary>
        /// Writes the log entry outside any transaction in progress, so that it stays when the
        /// import it reports on rolls back.
        /// </summary>
        public static void WriteIntegrationLog(int integrationID, IntegrationLogLevel level, IntegrationLogMessageType messageType, string message, string importType, string detail = "")
        {
            // If Save throws, the scope is disposed without Complete and the exception goes on to
            // the caller.
            using (var scope = new TransactionScope(TransactionScopeOption.Suppress))
            {
                IntegrationLog log = IntegrationLog.NewIntegrationLog();
                log.IntegrationID = integrationID;
                // The level and message type are stored by their enum names, such as "Error" or
                // "Session".
                log.LogLevel = level.ToString();
                log.MessageType = messageType.ToString();
                log.Message = message;
                log.ImportType = importType;
                log.Detail = detail;
                log.Save();
                scope.Complete();
            }
        }

        #endregion

        #region Vendors and purchase orders

        /// <summary>
        /// Creates an active vendor in the Inventory category and returns the object Save gives
        /// back, not the one built here.
        /// </summary>
        public static Vendor AddVendor(string vendorCode, string vendorName, string country, string state)
        {
            Vendor vendor = Vendor.NewVendor();
            vendor.VendorCode = vendorCode;
            vendor.VendorName = vendorName;
            vendor.Country = country;
            vendor.State = state;
            vendor.VendorStatusID = (int)VendorStatus.Active;
            vendor.CategoryList.Add(new VendorCategory { VendorCategoryDesc = IntegrationStringResources.Inventory });
            return vendor.Save();
        }

        public static void UpdateVendor(Vendor vendor, string vendorName)
        {
            // Only the name changes; the vendor's code, country and state stay as they are.
            vendor.VendorName = vendorName;
            vendor.Save();
        }

        /// <summary>
        /// Adds the purchase order with its purchase order account, which opens with the amount.
        /// </summary>
        public static VendorPurchaseOrder AddPurchaseOrder(int vendorID, string purchaseOrderNumber, DateTime expirationDate, string description, decimal amount)
        {
            VendorPurchaseOrder purchaseOrder = VendorPurchaseOrder.NewVendorPurchaseOrder();
            purchaseOrder.VendorID = vendorID;
            purchaseOrder.PurchaseOrderNumber = purchaseOrderNumber;
            purchaseOrder.ExpirationDate = expirationDate;
            purchaseOrder.Description = description;
            // The order is replaced by what Save returns so that the PurchaseOrderID read next
            // comes from the saved object. The account is saved separately afterwards, so a
            // failure there leaves the order saved unless a transaction around the caller rolls it
            // back.
            purchaseOrder = purchaseOrder.Save();

            PurchaseOrderAccount account = PurchaseOrderAccount.NewPurchaseOrderAccount();
            account.PurchaseOrderID = purchaseOrder.PurchaseOrderID;
            account.Amount = amount;
            account.Save();
            return purchaseOrder;
        }

        public static void UpdateVendorPurchaseOrder(VendorPurchaseOrder purchaseOrder, string description, DateTime expirationDate)
        {
            purchaseOrder.Description = description;
            purchaseOrder.ExpirationDate = expirationDate;
            purchaseOrder.Save();
        }

        /// <summary>
        /// The ID of the purchase order's account, or 0 when it has none.
        /// </summary>
        public static int GetIntegrationPurchaseOrderAccount(int purchaseOrderID)
        {
            return PurchaseOrderAccount.GetByPurchaseOrderID(purchaseOrderID).PurchaseOrderAccountID;
        }

        /// <summary>
        /// Adds the amount, which may be negative, to the account.
        /// </summary>
        public static void IncrementPurchaseOrderAccountAmount(int purchaseOrderAccountID, decimal amount)
        {
            // An account holding 500 that is given -120 ends at 380.
            PurchaseOrderAccount account = PurchaseOrderAccount.Get(purchaseOrderAccountID);
            account.Amount += amount;
            account.Save();
        }

        #endregion

        #region Parts

        public static void AddMissingPartCategory(string partCategory)
        {
            // Blank or whitespace text is skipped, and a category is added only when the lookup by
            // its text gives PartCategoryID 0.
            if (!string.IsNullOrWhiteSpace(partCategory) && TLPartCategory.Get(partCategory).PartCategoryID == 0)
            {
                TLPartCategory category = TLPartCategory.NewTLPartCategory();
                category.Description = partCategory;
                category.Save();
            }
        }

        /// <summary>
        /// Adds an active part, with its storeroom's default markup.
        /// </summary>
        public static Part AddPart(string storeroom, string partNumber, string partDescription, string unitOfOrder, string unitOfIssue, decimal unitMultiplier,
            int itemTypeID, string partCategory, string binLocation, decimal maxLevel, decimal reorderPoint)
        {
            Part part = Part.NewPart();
            part.Storeroom = storeroom;
            part.PartNumber = partNumber;
            part.PartName = partDescription;
            part.UnitOfOrder = unitOfOrder;
            part.UnitOfIssue = unitOfIssue;
            part.UnitMultiplier = unitMultiplier;
            part.PartTypeID = itemTypeID;
            part.PartCategory = partCategory;
            part.BinLocation = binLocation;
            part.MaxLevel = maxLevel;
            part.ReorderPoint = reorderPoint;
            // The markup is copied from the storeroom's default when the part is created; a later
            // change to that default does not reach the part through this method.
            part.Markup = TLStoreroomInfo.GetInfo(storeroom, false).DefaultMarkup;
            // The status is stored by its enum name.
            part.PartStatus = PartStatus.Active.ToString();
            return part.Save();
        }

        /// <summary>
        /// Updates the category, description and bin that are given; the maximum level and
        /// reorder point only when updateStockLevels is set.
        /// </summary>
        public static void UpdatePart(PartIdentification part, string partCategory, string partDescription, string binLocation, decimal maxLevel, decimal reorderPoint, bool updateStockLevels)
        {
            // Blank or whitespace values keep the part's current category, description and bin, so
            // an import row with an empty field does not clear it.
            if (!string.IsNullOrWhiteSpace(partCategory))
                part.PartCategory = partCategory;
            if (!string.IsNullOrWhiteSpace(partDescription))
                part.PartName = partDescription;
            if (!string.IsNullOrWhiteSpace(binLocation))
                part.BinLocation = binLocation;
            // When the flag is set, both levels are written as given, zero included; when it is
            // clear, the part keeps its levels even if values are passed.
            if (updateStockLevels)
            {
                part.MaxLevel = maxLevel;
                part.ReorderPoint = reorderPoint;
            }
            part.Save();
        }

        public static VendorPart AddVendorItem(int vendorID, string vendorPartNumber, int partID)
        {
            VendorPart vendorPart = VendorPart.NewVendorPart();
            vendorPart.VendorID = vendorID;
            vendorPart.VendorPartNumber = vendorPartNumber;
            vendorPart.PartID = partID;
            // Links the part to the vendor under the vendor's own part number and returns the
            // saved link.
            return vendorPart.Save();
        }

        #endregion

        #region Data maps

        public static void AddDataMap(int integrationID, string systemName, string tableName, string columnName, string columnValue, string keyValue)
        {
            // No lookup for an existing map runs first, so each call creates a new map from the
            // values given.
            DataMap map = DataMap.NewDataMap();
            map.IntegrationID = integrationID;
            map.SystemName = systemName;
            map.TableName = tableName;
            map.ColumnName = columnName;
            map.ColumnValue = columnValue;
            map.KeyValue = keyValue;
            map.Save();
        }

        public static void DeleteDataMap(int datamapID)
        {
            DataMap map = DataMap.Get(datamapID);
            // An ID that finds no map gives DatamapID 0 or less, and the call then does nothing.
            // Delete only marks a found map, and the Save that follows removes it.
            if (map.DatamapID > 0)
            {
                map.Delete();
                map.Save();
            }
        }

        #endregion
    }
}
