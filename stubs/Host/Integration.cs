// Stand-in for the host inventory system, which can't be had here: data maps and the integration
// log over the in-memory HostStore. Only the members that src/ and its Function call.
using System;
using System.Linq;
using Csla;
using FASTER.Application.Common;
using FASTER.Business.Integration;

namespace FASTER.Business.Integration
{
    /// <summary>
    /// Maps a key of the other system to a value of this one, for an integration.
    /// </summary>
    [Serializable]
    public class DataMap : HostObject<DataMap>
    {
        internal override int Key { get => DatamapID; set => DatamapID = value; }

        public int DatamapID { get; set; }
        public int IntegrationID { get; set; }
        public string SystemName { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string ColumnValue { get; set; }
        public string KeyValue { get; set; }

        private DataMap()
        {
        }

        public static DataMap NewDataMap()
        {
            return DataPortal.Create<DataMap>();
        }

        public static DataMap Get(int datamapID)
        {
            return Fetch(datamapID);
        }
    }

    [Serializable]
    public class IntegrationLog : HostObject<IntegrationLog>
    {
        internal override int Key { get => IntegrationLogID; set => IntegrationLogID = value; }

        public int IntegrationLogID { get; set; }
        public int IntegrationID { get; set; }
        public string LogLevel { get; set; }
        public string MessageType { get; set; }
        public string Message { get; set; }
        public string ImportType { get; set; }
        public string Detail { get; set; }

        private IntegrationLog()
        {
        }

        public static IntegrationLog NewIntegrationLog()
        {
            return DataPortal.Create<IntegrationLog>();
        }
    }
}

namespace FASTER.BusinessInfo.Integration
{
    public class DataMapInfo
    {
        public int DatamapID { get; set; }
        public string ColumnValue { get; set; }

        /// <summary>
        /// The map of the key, and of the value too when one is given; ID 0 and no value when
        /// there is none.
        /// </summary>
        public static DataMapInfo GetInfo(int integrationID, string systemName, string tableName, string columnName, string columnValue, string keyValue)
        {
            DataMap map = HostStore.Rows<DataMap>().FirstOrDefault(m => m.IntegrationID == integrationID && m.SystemName == systemName
                && m.TableName == tableName && m.ColumnName == columnName && m.KeyValue == keyValue
                && (columnValue == null || m.ColumnValue == columnValue));
            return map == null ? new DataMapInfo() : HostStore.Copy(map, new DataMapInfo());
        }
    }
}
