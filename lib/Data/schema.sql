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
