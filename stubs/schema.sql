-- Stand-in for the Materials Manager database (the host's Access file), as SQLite: the tables and
-- columns that the processor reads and writes, in their plainest form, with a few sample rows.
CREATE TABLE Up18POHeader (POHeaderID TEXT PRIMARY KEY, POID TEXT, VendorID TEXT, PODate DATETIME, Status TINYINT,
  PayloadID TEXT, VendorConfID TEXT, ReqDeliveryDate DATETIME, Rush TINYINT, DateVendor DATETIME, DatePrinted DATETIME,
  DateUpdated DATETIME, DateUploaded DATETIME, Comment TEXT, RespCode TEXT, RespMsg TEXT, TechID TEXT);
CREATE TABLE Up18PODetail (PODetailID INTEGER PRIMARY KEY, POHeaderID TEXT, LineNumber INTEGER, ProductID TEXT,
  ProductName TEXT, VendorUOM TEXT, Qty REAL, Cost CURRENCY);
CREATE TABLE Up18ROHeader (ROHeaderID TEXT PRIMARY KEY, BillID INTEGER, ROID TEXT, RODate DATETIME, Status TINYINT,
  CarYear TEXT, CarModel TEXT, CarMake TEXT, DateUploaded DATETIME, DatePrinted DATETIME, DateUpdated DATETIME,
  ROComment TEXT, InsuranceName TEXT, VIN TEXT, BodyStyle TEXT, TrimCode TEXT, TrimPackage TEXT, BodyHrs TEXT,
  RefinishHrs TEXT, IsActive TINYINT, NeedSync TINYINT);
CREATE TABLE Up18RODetail (RODetailID INTEGER PRIMARY KEY, ROHeaderID TEXT, LineNumber INTEGER, ProductID TEXT,
  ProductName TEXT, UseLocationID TEXT, TechID TEXT, Qty REAL, ProductCost CURRENCY, ProductList CURRENCY, Billable BIT);
CREATE TABLE Up18Product (ProductID TEXT PRIMARY KEY, ProductName TEXT, Barcode TEXT, VendorID INTEGER, VendorUOM TEXT,
  Cost CURRENCY, List CURRENCY, Category TEXT, ShopUOM TEXT, AzureProductID INTEGER);
CREATE TABLE Up18Technician (TechID TEXT PRIMARY KEY, TechName TEXT, IsActive TINYINT);
CREATE TABLE Up18ProductDownload (ProductID TEXT, ProductName TEXT, Barcode TEXT, VendorID INTEGER, VendorUOM TEXT,
  VendorUSize INTEGER, MinQty INTEGER, Manufacturer TEXT, Cost CURRENCY, List CURRENCY, ClassID INTEGER, Billable TINYINT,
  Status TINYINT, POStatusID TINYINT, Selected TINYINT, ToPrint TINYINT, Included TINYINT, DateImported DATETIME,
  DateUpdated DATETIME, ProductComment TEXT, RptQtyUsed TINYINT, RptPercentUsed TINYINT, Barcode2 TEXT, SuggestBarcode TEXT,
  ProductRowOwner TINYINT, CostOwner TINYINT, ListPriceOwner TINYINT, Category TEXT, CountQOHasVendor TINYINT,
  AzureProductID INTEGER, ShopUOM TEXT);
CREATE TABLE Up18Breakout (BreakoutID INTEGER, ProductID TEXT, VendorID TEXT, VendorUOM TEXT, UOM TEXT, Qty INTEGER,
  DateUpdated DATETIME, IsLocal INTEGER);
CREATE TABLE Up18Version (LicenseValidated BIT, UseAutoOrder BIT, CCCEnabled BIT, FacilityID INTEGER);

INSERT INTO Up18POHeader VALUES ('PO-0001', '10001', '7', '2026-11-02 09:15:00', 1, NULL, NULL, '2026-11-05 00:00:00', 0,
  NULL, '2026-11-02 09:20:00', '2026-11-02 09:20:00', NULL, 'Weekly paint order', NULL, NULL, 'T01');
INSERT INTO Up18PODetail VALUES (1, 'PO-0001', 1, 'PRIMER-1', 'Epoxy primer gray', 'GAL', 2, 62.5);
INSERT INTO Up18ROHeader VALUES ('RH-0001', 3001, 'RO-1001', '2026-11-20 08:00:00', 2, '2019', 'Camry', 'Toyota', NULL, NULL,
  '2026-11-20 16:30:00', 'Rear bumper & quarter panel', 'State Farm', '4T1B11HK5KU000001', '4D SED', 'LE', 'Convenience', '6.5',
  '3.2', 1, 1);
INSERT INTO Up18ROHeader VALUES ('RH-0002', 3002, 'RO-1002', '2026-10-02 08:00:00', 3, '2017', 'F-150', 'Ford', '2026-10-05 10:00:00',
  NULL, '2026-10-05 09:00:00', NULL, 'Geico', '1FTEW1EP5HK000002', 'PICKUP', NULL, NULL, '2.0', '1.0', 1, 0);
INSERT INTO Up18RODetail VALUES (1, 'RH-0001', 1, 'PRIMER-1', 'Epoxy primer gray', 'BOOTH1', 'T01', 1.5, 62.5, 89.95, 1);
INSERT INTO Up18RODetail VALUES (2, 'RH-0001', 2, 'SAND-320', 'Sanding disc P320', 'PREP', 'T01', 12, 0.45, 0.8, 0);
INSERT INTO Up18RODetail VALUES (3, 'RH-0002', 1, 'CLEAR-2', 'Clear coat high solids', 'BOOTH1', 'T02', 2, 28.1, 41.0, 1);
INSERT INTO Up18Product VALUES ('PRIMER-1', 'Epoxy primer gray', 'PRIMER-1-GAL', 7, 'GAL', 62.5, 89.95, 'Primers', 'GAL', 5001);
INSERT INTO Up18Product VALUES ('CLEAR-2', 'Clear coat high solids', '0765432100012', 7, 'CS', 28.1, 41.0, 'Clears', 'QT', 5002);
INSERT INTO Up18Product VALUES ('SAND-320', 'Sanding disc P320', 'SAND-320-BX', 9, 'BX', 0.45, 0.8, 'Abrasives', 'EA', 5003);
INSERT INTO Up18Technician VALUES ('T01', 'Pat Painter', 1);
INSERT INTO Up18Technician VALUES ('T02', 'Sam Sander', 1);
INSERT INTO Up18ProductDownload (ProductID, ProductName, Barcode, VendorID, VendorUOM, Cost, List, AzureProductID, ShopUOM)
  VALUES ('PRIMER-1', 'Primer (old name)', 'PRIMER-1-GAL', 7, 'GAL', 60.0, 85.0, 5001, 'GAL');
INSERT INTO Up18Version VALUES (0, 0, 0, 0);
