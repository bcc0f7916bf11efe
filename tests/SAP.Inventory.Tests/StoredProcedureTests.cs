/*
 * Runs BusinessHelper and PartIssueReturnExportInfoList against a live database, seeding faster
 * and integration tables through plain SQL and reading results back the same way. Sql opens a
 * fresh connection for every statement, so each seed row is written before the code under test
 * reads it. Most tests first delete the rows they use so reruns stay repeatable; the integration
 * account test instead compares row counts before and after.
 */
using System;
using System.Linq;
using FASTER.Application.Common;
using MySqlConnector;
using SAP.Inventory.Business;
using Xunit;

namespace SAP.Inventory.Tests
{
    /// <summary>
    /// Runs against the MariaDB that db/setup.sh starts; each test puts its own rows in.
    /// </summary>
    public class StoredProcedureTests
    {
        /// <summary>
        /// The connection string comes from the environment variable named by
        /// ZennotiaConnectionManager, falling back to its default. ExecuteScalar returns the first
        /// column of the first row, or null when no row comes back, and callers that insert or
        /// delete ignore the result.
        /// </summary>
        private static object Sql(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = new MySqlConnection(Environment.GetEnvironmentVariable(ZennotiaConnectionManager.ConnectionVariable) ?? ZennotiaConnectionManager.DefaultConnectionString);
            connection.Open();
            using var command = new MySqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            return command.ExecuteScalar();
        }

        private static void AddStoreroom(string plant, string storeroom, string code, bool isDefault)
        {
            Sql("INSERT INTO faster.TLStoreroomPlant (PlantNumber, StoreRoom, StoreroomCode, IsDefault) VALUES (@plant, @storeroom, @code, @isDefault)",
                ("@plant", plant), ("@storeroom", storeroom), ("@code", code), ("@isDefault", isDefault));
        }

        private static void AddIssue(string partNumber, decimal quantity, bool isReturn, string utcTime)
        {
            // utcTime is spliced into the SQL text, so callers pass either a quoted literal or an
            // expression such as UTC_TIMESTAMP(6). The storeroom is always MAIN.
            Sql("INSERT INTO faster.PartIssueReturn (PartNumber, Storeroom, Quantity, IsReturn, TransactionDate) VALUES (@part, 'MAIN', @quantity, @isReturn, " + utcTime + ")",
                ("@part", partNumber), ("@quantity", quantity), ("@isReturn", isReturn));
        }

        [Fact]
        public void StoreroomGetFindsAPlantsDefaultStoreroomOrNull()
        {
            Sql("DELETE FROM faster.TLStoreroomPlant WHERE PlantNumber IN ('1000', '2000')");
            AddStoreroom("1000", "0001", "MAIN", true);
            AddStoreroom("1000", "0002", "EAST", false);
            AddStoreroom("2000", "0001", "WEST", false);

            // Plant 1000 has MAIN as its default. Plant 2000 has only a non-default row, and the
            // lookup returns an object whose StoreroomCode is null rather than a null object.
            Assert.Equal("MAIN", BusinessHelper.StoreroomGet("1000").StoreroomCode);
            Assert.Null(BusinessHelper.StoreroomGet("2000").StoreroomCode);
        }

        [Fact]
        public void StoreroomGetMapsAPlantAndStoreroomPair()
        {
            Sql("DELETE FROM faster.TLStoreroomPlant WHERE PlantNumber = '3000'");
            AddStoreroom("3000", "0001", "MAIN", true);
            AddStoreroom("3000", "0002", "EAST", false);

            // A plant and storeroom pair selects that exact row regardless of the default flag.
            // Storeroom 0003 has no row, so the code comes back null.
            Assert.Equal("EAST", BusinessHelper.StoreroomGet("3000", "0002").StoreroomCode);
            Assert.Null(BusinessHelper.StoreroomGet("3000", "0003").StoreroomCode);
        }

        [Fact]
        public void InsertIntegrationAccountWritesTheAccountRow()
        {
            long before = Convert.ToInt64(Sql("SELECT COUNT(*) FROM integration.IntegrationAccount"));

            BusinessHelper.InsertIntegrationAccount();

            Assert.Equal(before + 1, Convert.ToInt64(Sql("SELECT COUNT(*) FROM integration.IntegrationAccount")));
            // The newest row by ID is taken as the one just written.
            Assert.Equal("SapInventorySync", Sql("SELECT AccountName FROM integration.IntegrationAccount ORDER BY IntegrationAccountID DESC LIMIT 1"));
        }

        [Fact]
        public void ExportReturnsTheRecordsSinceTheLastRunInTheTimeZoneAndTheRunTime()
        {
            Sql("DELETE FROM faster.PartIssueReturn");
            // Time zone 5 is set to +02:00 and issue times are stored in UTC. So 10:00 becomes
            // 12:00, and 23:30 rolls over to 01:30 the next day.
            Sql("REPLACE INTO faster.TimeZone (TimeZoneID, UtcOffset) VALUES (5, '+02:00')");
            AddIssue("P1", 2, false, "'2026-12-01 10:00:00'");
            AddIssue("P2", 1.5m, true, "'2026-12-01 23:30:00'");
            // MinValue as the last run lets the first export include every row.
            DateTime lastExecution = DateTime.MinValue;

            var records = PartIssueReturnExportInfoList.GetInfoList(5, ref lastExecution).Select(info => info.Records).ToList();

            // Each record is pipe-joined: type, part, storeroom, quantity with three decimals (1.5
            // → 1.500) and local time. IsReturn chooses RETURN over ISSUE.
            Assert.Equal(new[] { "ISSUE|P1|MAIN|2.000|2026-12-01 12:00:00", "RETURN|P2|MAIN|1.500|2026-12-02 01:30:00" }, records);
            // GetInfoList writes the run time back through ref in the zone's local time, within a
            // minute of UTC plus two hours.
            Assert.InRange(lastExecution, DateTime.UtcNow.AddHours(2).AddMinutes(-1), DateTime.UtcNow.AddHours(2).AddMinutes(1));

            DateTime firstRun = lastExecution;
            // P3 is stamped with the database's current UTC time, so it falls after the first run.
            AddIssue("P3", 4, false, "UTC_TIMESTAMP(6)");

            records = PartIssueReturnExportInfoList.GetInfoList(5, ref lastExecution).Select(info => info.Records).ToList();

            // Only P3 is newer than the stored run time. Its timestamp is not fixed, so only the
            // prefix is checked.
            Assert.StartsWith("ISSUE|P3|MAIN|4.000|", Assert.Single(records));
            Assert.True(lastExecution > firstRun);

            // A time the caller keeps limits the export too: 20:00 at +02:00 comes after P1.
            lastExecution = new DateTime(2026, 12, 1, 20, 0, 0);
            // 20:00 local is 18:00 UTC. P1 at 10:00 UTC is excluded, while P2 at 23:30 UTC and P3
            // remain, in that order.
            records = PartIssueReturnExportInfoList.GetInfoList(5, ref lastExecution).Select(info => info.Records).ToList();

            Assert.Equal(2, records.Count);
            Assert.Equal("RETURN|P2|MAIN|1.500|2026-12-02 01:30:00", records[0]);
            Assert.StartsWith("ISSUE|P3|MAIN|4.000|", records[1]);
        }
    }
}
