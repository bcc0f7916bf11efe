// Imports one physical count on the in-memory host stand-in and prints what it changed.
// Usage: dotnet run --project example -- [counted quantity, default 7]
using System;
using System.Globalization;
using FASTER.Application.Common;
using FASTER.Business.Part;
using FASTER.BusinessInfo.Part;
using SAP.Inventory.Application;
using SAP.Inventory.Business;

// Counted quantity from the first argument, parsed with the invariant culture so that "7.5" reads
// the same under any locale; 7 when no argument is given.
decimal counted = args.Length > 0 ? decimal.Parse(args[0], CultureInfo.InvariantCulture) : 7;

// Settings are stored as text, so the Average costing method goes in as its integer value.
HostStore.SetSetting(ApplicationSetting.CostingMethod, ((int)CostingMethodType.Average).ToString());
HostStore.AddStoreroom("MAIN", 0.25m);
Part part = Function.AddPart("MAIN", "P1", "Oil filter", "EA", "EA", 1, 1, "Filters", "A1", 0, 0);
// Opening stock of 10 at unit cost 5, put straight into the store without writing an inventory
// transaction.
HostStore.PutStock(part.PartID, 10, 5m);

PartQuantityAdjustment count = PartQuantityAdjustment.New();
count.SapHanaPk = "C1";
// Rejection messages show this key column name and C1 as their {0} and {1}.
count.PrimaryKeyColumnName = IntegrationStringResources.PCC_PHYCOUNT_PK;
count.ItemNumber = "P1";
count.Storeroom = "MAIN";
count.IsPhysicalCountImport = true;
count.Count = counted;
count.Binlocation = "B2";
count.Save();

// Quantity on hand and bin are read back from the store after Save.
Console.WriteLine($"Part P1 in MAIN: counted {count.Count}, variance {count.Variance}, on hand now {HostStore.QuantityOnHand(part.PartID)}, bin {PartIdentification.Get(part.PartID, false).BinLocation}");
