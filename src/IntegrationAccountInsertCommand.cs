/*
 * A command object that, when run through the data portal, calls one stored procedure in a
 * transaction scope to insert an integration account. It takes no input and returns nothing.
 */
using FASTER.Application.Common;
using Csla;
using System;
using System.Data;

namespace SAP.Inventory.Business
{
    [Serializable]
    public class IntegrationAccountInsertCommand : CommandBase<IntegrationAccountInsertCommand>
    {
        public IntegrationAccountInsertCommand()
        { }

        [Transactional(TransactionalTypes.TransactionScope)]
        protected override void DataPortal_Execute()
        {
            using (ZennotiaConnectionManager connectionManager = ZennotiaConnectionManager.GetMultiTennantManager())
            {
                using (CommandWrapper command = connectionManager.CreateCommand(CommandType.StoredProcedure, "integration.SapInventorySyncIntegrationAccountInsert"))
                {
                    // No result is read here. A failure surfaces as an exception, which leaves the
                    // transaction scope uncompleted.
                    command.ExecuteNonQuery(doNotUseCommandTimeout: true);
                }
            }
        }
    }
}
