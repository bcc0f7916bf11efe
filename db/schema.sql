-- The databases, tables and stored procedures that the storeroom look-ups, the integration
-- account insert and the issued/returned parts export call. Safe to load again: it keeps data.

CREATE DATABASE IF NOT EXISTS faster;
CREATE DATABASE IF NOT EXISTS integration;

-- A plant's storerooms: each maps a plant and storeroom pair to the storeroom code, and one of
-- a plant's rows may be its default.
CREATE TABLE IF NOT EXISTS faster.TLStoreroomPlant (
    PlantNumber   VARCHAR(20) NOT NULL,
    StoreRoom     VARCHAR(20) NOT NULL,
    StoreroomCode VARCHAR(20) NOT NULL,
    IsDefault     BIT NOT NULL DEFAULT 0,
    PRIMARY KEY (PlantNumber, StoreRoom)
);

-- Time zones by ID, as offsets from UTC such as '+02:00'.
CREATE TABLE IF NOT EXISTS faster.TimeZone (
    TimeZoneID INT NOT NULL PRIMARY KEY,
    UtcOffset  VARCHAR(6) NOT NULL
);

-- Parts issued from or returned to a storeroom; TransactionDate is in UTC.
CREATE TABLE IF NOT EXISTS faster.PartIssueReturn (
    PartIssueReturnID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PartNumber        VARCHAR(50) NOT NULL,
    Storeroom         VARCHAR(20) NOT NULL,
    Quantity          DECIMAL(18, 3) NOT NULL,
    IsReturn          BIT NOT NULL DEFAULT 0,
    TransactionDate   DATETIME(6) NOT NULL
);

CREATE TABLE IF NOT EXISTS integration.IntegrationAccount (
    IntegrationAccountID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    AccountName          VARCHAR(50) NOT NULL,
    CreatedDate          DATETIME(6) NOT NULL
);

DELIMITER //

DROP PROCEDURE IF EXISTS faster.TLStoreroomDefaultGet //
CREATE PROCEDURE faster.TLStoreroomDefaultGet(IN p_PlantNumber VARCHAR(20))
BEGIN
    SELECT StoreroomCode FROM faster.TLStoreroomPlant
    WHERE PlantNumber = p_PlantNumber AND IsDefault = 1
    ORDER BY StoreRoom LIMIT 1;
END //

DROP PROCEDURE IF EXISTS faster.TLUserDefinedGet //
CREATE PROCEDURE faster.TLUserDefinedGet(IN p_PlantNumber VARCHAR(20), IN p_StoreRoom VARCHAR(20))
BEGIN
    SELECT StoreroomCode FROM faster.TLStoreroomPlant
    WHERE PlantNumber = p_PlantNumber AND StoreRoom = p_StoreRoom;
END //

DROP PROCEDURE IF EXISTS integration.SapInventorySyncIntegrationAccountInsert //
CREATE PROCEDURE integration.SapInventorySyncIntegrationAccountInsert()
BEGIN
    INSERT INTO integration.IntegrationAccount (AccountName, CreatedDate)
    VALUES ('SapInventorySync', UTC_TIMESTAMP(6));
END //

-- Returns one Records line per part issued or returned since p_LastExecutionDateTime, the
-- caller's last run, its time shown in the given time zone (UTC when the zone is unknown), and
-- sets p_LastExecutionDateTime to this run's time. Both run times are in that zone.
DROP PROCEDURE IF EXISTS integration.StockIssuedReturnedPartExport //
CREATE PROCEDURE integration.StockIssuedReturnedPartExport(IN p_TimeZoneID INT, INOUT p_LastExecutionDateTime DATETIME(6))
BEGIN
    DECLARE v_Now DATETIME(6) DEFAULT UTC_TIMESTAMP(6);
    DECLARE v_Offset VARCHAR(6) DEFAULT '+00:00';

    SELECT COALESCE(MAX(UtcOffset), '+00:00') INTO v_Offset FROM faster.TimeZone
    WHERE TimeZoneID = p_TimeZoneID;

    SELECT CONCAT_WS('|', IF(IsReturn = 1, 'RETURN', 'ISSUE'), PartNumber, Storeroom, Quantity,
                     DATE_FORMAT(CONVERT_TZ(TransactionDate, '+00:00', v_Offset), '%Y-%m-%d %H:%i:%s')) AS Records
    FROM faster.PartIssueReturn
    WHERE (p_LastExecutionDateTime IS NULL OR TransactionDate > CONVERT_TZ(p_LastExecutionDateTime, v_Offset, '+00:00'))
      AND TransactionDate <= v_Now
    ORDER BY TransactionDate, PartIssueReturnID;

    SET p_LastExecutionDateTime = CONVERT_TZ(v_Now, '+00:00', v_Offset);
END //

DELIMITER ;
