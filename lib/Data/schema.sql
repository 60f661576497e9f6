-- Tables of the business library. Names follow the classes and properties; NULL stands for
-- int.MinValue and DateTime.MinValue.

-- Code tables (dials). Plain dials share Dial, keyed by dial code; dials with typed columns have
-- tables of their own.
CREATE TABLE Dial (DialCode TEXT NOT NULL, ID INTEGER NOT NULL, Code TEXT NOT NULL, Name TEXT NOT NULL, PRIMARY KEY (DialCode, ID));
CREATE TABLE Country (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL, EU INTEGER NOT NULL);
CREATE TABLE Currency (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL, SG TEXT NOT NULL);
CREATE TABLE ContactLocation (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL);
CREATE TABLE ContactWebShopSetting (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL);
CREATE TABLE ContactBranchInfo (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL, IDCatalogDefault INTEGER);
CREATE TABLE Store (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL, StoreTypeCode TEXT NOT NULL, StoreTypeName TEXT NOT NULL);
CREATE TABLE WorkSourceType (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL, IDParent INTEGER);
CREATE TABLE WorkSource (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL, IDWorkSourceType INTEGER NOT NULL, IDState INTEGER NOT NULL, IDWorkTypeList TEXT NOT NULL);
CREATE TABLE VehicleModelSerie (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL, IDVehicleBrand INTEGER NOT NULL);
CREATE TABLE VehicleModel (ID INTEGER PRIMARY KEY, Code TEXT NOT NULL, Name TEXT NOT NULL, IDVehicleModelSerie INTEGER NOT NULL);

-- Users of the application.
CREATE TABLE User (IDUser INTEGER PRIMARY KEY, Name TEXT NOT NULL, IDOwner INTEGER NOT NULL, IDBranch INTEGER NOT NULL);

-- Contacts: companies (1001), persons (1003) and vehicles (1200) in one table.
CREATE TABLE Contact (
    IDContact INTEGER PRIMARY KEY,
    IDObjectType INTEGER NOT NULL,
    Name TEXT NOT NULL DEFAULT '',
    NumID TEXT,
    VATNum TEXT,
    IDCountry INTEGER,
    IDLegalForm INTEGER,
    Street TEXT,
    City TEXT,
    ZIP TEXT,
    FirstName TEXT,
    LastName TEXT,
    IDGenderType INTEGER,
    SPZ TEXT,
    IDVehicleBrand INTEGER,
    IDVehicleModelSerie INTEGER,
    IDVehicleModel INTEGER,
    IDVehicleBodywork INTEGER,
    IDVehicleFuel INTEGER,
    IDVehicleKind INTEGER,
    IDRegistrationCountry INTEGER,
    KMState INTEGER);

-- Partner roles of contacts: IDObjectType is the partner type (3010 customer, 3200 vehicle).
CREATE TABLE Partner (IDPartner INTEGER PRIMARY KEY, IDContact INTEGER NOT NULL REFERENCES Contact, IDObjectType INTEGER NOT NULL, Selected INTEGER NOT NULL DEFAULT 0, UNIQUE (IDContact, IDObjectType));

-- Links between partners: IDPartnerLinkType 3201 links a vehicle's partner to its owner's.
CREATE TABLE PartnerLink (IDPartnerLink INTEGER PRIMARY KEY, IDPartner INTEGER NOT NULL REFERENCES Partner, IDPartnerLinked INTEGER NOT NULL REFERENCES Partner, IDPartnerLinkType INTEGER NOT NULL);

-- Area C: items, the sortiment tree and the parts of service items.
-- Items: IDObjectType 2100 system item (not editable), 2110 service item.
CREATE TABLE Item (IDItem INTEGER PRIMARY KEY, IDObjectType INTEGER NOT NULL, ItemCode TEXT NOT NULL UNIQUE, ItemName TEXT NOT NULL, IDUnit INTEGER NOT NULL, OptimalAmount REAL);
-- Sortiment tree: a row with IDItem places that item in the tree, a row without is a group.
CREATE TABLE ItemSortiment (ID INTEGER PRIMARY KEY, IDParent INTEGER REFERENCES ItemSortiment, Name TEXT NOT NULL, ImageFileName TEXT, IDItem INTEGER REFERENCES Item);
CREATE TABLE ItemProp (ID INTEGER PRIMARY KEY, IDItem INTEGER NOT NULL REFERENCES Item, Property TEXT NOT NULL, Value TEXT NOT NULL);
-- Service data: the items that have a row here are the service items.
CREATE TABLE ItemService (IDItem INTEGER PRIMARY KEY REFERENCES Item, IDItemServiceKind INTEGER NOT NULL);
CREATE TABLE ItemText (ID INTEGER PRIMARY KEY, IDItem INTEGER NOT NULL REFERENCES Item, TextType TEXT NOT NULL, Text TEXT NOT NULL);
CREATE TABLE ObjectAttributeTree (ID INTEGER PRIMARY KEY, IDObject INTEGER NOT NULL, Attribute TEXT NOT NULL, Value TEXT NOT NULL);
CREATE TABLE PriceListItemDetail (ID INTEGER PRIMARY KEY, IDItem INTEGER NOT NULL REFERENCES Item, Price REAL NOT NULL, IDPriceRoundValue INTEGER NOT NULL);
-- Prices per currency, without VAT.
CREATE TABLE ItemPrice (IDItem INTEGER NOT NULL REFERENCES Item, IDCurrency INTEGER NOT NULL REFERENCES Currency, Price REAL NOT NULL, PRIMARY KEY (IDItem, IDCurrency));

-- Area D: service orders. An order (document type 10003; state 0 open, 10 closed, -1 deleted)
-- with its customer and vehicle, its dates (10010 VAT date, 10020 due date) and lines.
CREATE TABLE OrderOut (IDDoc INTEGER PRIMARY KEY, IDDocType INTEGER NOT NULL, DocNumber TEXT NOT NULL, IDOwner INTEGER NOT NULL, IDBranch INTEGER NOT NULL, IDState INTEGER NOT NULL,
    IDUserCreate INTEGER, CreateTime TEXT NOT NULL, IDOrderingType INTEGER, IDCurrency INTEGER, IDTaxRule INTEGER, IDCustomer INTEGER, IDCustomerObjectType INTEGER, CustomerName TEXT,
    IDVehicle INTEGER, VehicleSPZ TEXT, KMStateUpdated INTEGER NOT NULL DEFAULT 0,
    Flag INTEGER NOT NULL DEFAULT 0, DocNote TEXT, NoteInternal TEXT, VehicleDriverName TEXT, VehicleDriverPhone TEXT);
CREATE TABLE DocDate (IDDoc INTEGER NOT NULL, IDDocDateType INTEGER NOT NULL, Date TEXT NOT NULL, PRIMARY KEY (IDDoc, IDDocDateType));
CREATE TABLE OrderOutFlow (ID INTEGER PRIMARY KEY, IDDoc INTEGER NOT NULL REFERENCES OrderOut, RowNumber INTEGER NOT NULL, IDFlowMain INTEGER, IDItem INTEGER NOT NULL, ItemCode TEXT NOT NULL,
    ItemName TEXT NOT NULL, ItemNameAlt TEXT, Amount REAL NOT NULL, AmountBackorder REAL NOT NULL DEFAULT 0, Price REAL NOT NULL, IDStore INTEGER, B2CFlowStateCode TEXT,
    IsFlowWorkSourceRelevant INTEGER NOT NULL DEFAULT 0, WorkSourceNote TEXT);
CREATE TABLE FlowWorkSource (IDFlow INTEGER NOT NULL REFERENCES OrderOutFlow, IDWorkSource INTEGER NOT NULL, PRIMARY KEY (IDFlow, IDWorkSource));
-- Stock of the stores.
CREATE TABLE StoreStock (IDStore INTEGER NOT NULL, IDItem INTEGER NOT NULL, Amount REAL NOT NULL, PRIMARY KEY (IDStore, IDItem));
-- The wheel store: the tyres of vehicles, type 10 kept at a location, type 20 on the vehicle.
CREATE TABLE StoreExternal (ID INTEGER PRIMARY KEY, IDContactVehicle INTEGER NOT NULL, IDStoreExternalType INTEGER NOT NULL, IDSeason INTEGER, PneuDimension TEXT, PneuBrandModel TEXT,
    ItemDiscTypeCode TEXT, TreadDepth REAL, IDContactLocation INTEGER, IDDoc INTEGER, IDStoreDescriptorSource INTEGER, IsDiscarded INTEGER NOT NULL DEFAULT 0, DiscardingNote TEXT,
    IDDocDiscard INTEGER);
-- Tyre items: dimension, brand and model, load index (IndexKg) and speed index (INDEX), whose
-- names ItemPneuPropValue holds.
CREATE TABLE ItemPneu (IDItem INTEGER PRIMARY KEY REFERENCES Item, Width TEXT NOT NULL, Profile TEXT NOT NULL, Diameter TEXT NOT NULL, BrandModel TEXT NOT NULL, IndexKg TEXT NOT NULL,
    IndexSpeed TEXT NOT NULL);
CREATE TABLE ItemPneuPropValue (PropCode TEXT NOT NULL, Code TEXT NOT NULL, Name TEXT NOT NULL, PRIMARY KEY (PropCode, Code));
CREATE VIEW ItemPneuInfo AS SELECT IDItem, Width || '/' || Profile || ' R' || Diameter || ' ' || IndexKg || IndexSpeed AS PneuDimension, BrandModel AS PneuBrandModel FROM ItemPneu;
-- Catalog hierarchies by full code; type 30 holds the sortiments.
CREATE TABLE Hierarchy (ID INTEGER PRIMARY KEY, IDCatalog INTEGER NOT NULL, IDHierarchyType INTEGER NOT NULL, FullCode TEXT NOT NULL, Name TEXT NOT NULL);

-- Area E: work plans. A work requirement is what a plan is for: a simple one (IDDoc NULL, a plan
-- without an order) or a work line of a service order (a flow work: IDDoc, RowNumber, IDState 0, -1
-- deleted; its IDWorkRequirement is the line's IDFlow). A work plan books a work source for the
-- work from DateTimeFrom till DateTimeTill; IDState 0 planned, -1 deleted. The order's work flag is
-- OrderOut.Flag & 7 (OrderOutWorkFlagFullDialX: 0 none, 1 waiting, 2 in progress, 4 done).
CREATE TABLE WorkRequirement (IDWorkRequirement INTEGER PRIMARY KEY, IDDoc INTEGER REFERENCES OrderOut, RowNumber INTEGER, IDState INTEGER NOT NULL DEFAULT 0, Note TEXT);
CREATE TABLE WorkPlan (IDWorkPlan INTEGER PRIMARY KEY, IDWorkRequirement INTEGER NOT NULL REFERENCES WorkRequirement, IDWorkType INTEGER, IDWorkSource INTEGER, WorkCode TEXT,
    WorkName TEXT, Description TEXT, DateTimeFrom TEXT NOT NULL, DateTimeTill TEXT NOT NULL, IDState INTEGER NOT NULL DEFAULT 0);

-- Area A/W/S: documents, the wheel store and the sale board. The web shop an order came from;
-- DocInfo shows a document with its date, work flag, total without VAT and the day of its first
-- planned work.
ALTER TABLE OrderOut ADD COLUMN IDContactWebShopSetting INTEGER;
CREATE VIEW DocInfo AS SELECT o.*, o.IDDocType AS IDObjectType, o.CreateTime AS DocDate, o.Flag & 7 AS IDWorkFlag,
    (SELECT COALESCE(SUM(f.Amount * f.Price), 0) FROM OrderOutFlow f WHERE f.IDDoc = o.IDDoc) AS Total,
    (SELECT date(MIN(p.DateTimeFrom)) FROM WorkPlan p JOIN WorkRequirement r ON r.IDWorkRequirement = p.IDWorkRequirement
        WHERE r.IDDoc = o.IDDoc AND p.IDState <> -1 AND r.IDState <> -1) AS WorkPlanDate FROM OrderOut o;
