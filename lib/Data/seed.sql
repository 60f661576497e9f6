-- Code tables of every dial code that the view models request, then a few demo records.

INSERT INTO Dial (DialCode, ID, Code, Name) VALUES
('B2COrderStateDialX', 1, 'Ordered', 'Ordered'),
('B2COrderStateDialX', 2, 'Shipped', 'Shipped'),
('B2COrderStateDialX', 3, 'Delivered', 'Delivered'),
('B2COrderStateDialX', 4, 'Cancelled', 'Cancelled'),
('GenderTypeX', 1, 'M', 'Male'),
('GenderTypeX', 2, 'F', 'Female'),
('LegalFormX', 101, 'SRO', 'Limited liability company'),
('LegalFormX', 121, 'AS', 'Joint-stock company'),
('LegalFormX', 107, 'OSVC', 'Sole trader'),
('ItemDiscTypeDialX', 1, 'AL', 'Alloy'),
('ItemDiscTypeDialX', 2, 'PL', 'Steel'),
('ItemDiscTypeDialX', 3, 'BEZ', 'Without disc'),
('ItemSeasonDialX', 1, 'LL', 'Summer'),
('ItemSeasonDialX', 2, 'Z', 'Winter'),
('ItemSeasonDialX', 3, 'C', 'All season'),
('ItemServiceKindX', 1, 'WORK', 'Work'),
('ItemServiceKindX', 2, 'MAT', 'Material'),
('ItemServiceKindX', 3, 'OTHER', 'Other'),
('ObjectTypeX', 1001, 'COMPANY', 'Company'),
('ObjectTypeX', 1003, 'PERSON', 'Person'),
('ObjectTypeX', 1200, 'VEHICLE', 'Vehicle'),
('ObjectTypeX', 2100, 'ITEMSYS', 'System item'),
('ObjectTypeX', 2110, 'SERVICE', 'Service item'),
('ObjectTypeX', 3010, 'CUSTOMER', 'Customer'),
('ObjectTypeX', 3200, 'VEHICLEPARTNER', 'Vehicle partner'),
('ObjectTypeX', 10003, 'ORDEROUT', 'Service order'),
('OrderOutWorkFlagFullDialX', 0, 'NONE', 'No flag'),
('OrderOutWorkFlagFullDialX', 1, 'WAIT', 'Waiting'),
('OrderOutWorkFlagFullDialX', 2, 'WORK', 'In progress'),
('OrderOutWorkFlagFullDialX', 4, 'DONE', 'Done'),
('PriceRoundValueX', 1, '0.01', '0.01'),
('PriceRoundValueX', 2, '1', '1'),
('PriceRoundValueX', 3, '10', '10'),
('StateX', -1, 'DELETED', 'Deleted'),
('StateX', 0, 'OPEN', 'Open'),
('StateX', 10, 'CLOSED', 'Closed'),
('StoreExternalTypeX', 10, 'STORE', 'Stored'),
('StoreExternalTypeX', 20, 'VEHICLE', 'On the vehicle'),
('UnitX', 1, 'ks', 'pcs'),
('UnitX', 2, 'h', 'hour'),
('UnitX', 3, 'kpl', 'set'),
('VehicleBodyworkDialX', 1, 'SEDAN', 'Sedan'),
('VehicleBodyworkDialX', 2, 'COMBI', 'Estate'),
('VehicleBodyworkDialX', 3, 'VAN', 'Van'),
('VehicleBrandDialX', 1, 'SKODA', 'Skoda'),
('VehicleBrandDialX', 2, 'VW', 'Volkswagen'),
('VehicleBrandDialX', 3, 'FORD', 'Ford'),
('VehicleFuelDialX', 1, 'PETROL', 'Petrol'),
('VehicleFuelDialX', 2, 'DIESEL', 'Diesel'),
('VehicleFuelDialX', 3, 'ELECTRIC', 'Electric'),
('VehicleKindDialX', 1, 'CAR', 'Passenger car'),
('VehicleKindDialX', 2, 'VAN', 'Van'),
('VehicleKindDialX', 3, 'TRUCK', 'Truck'),
('WorkTypeDialX', 1, 'MNT', 'Tyre fitting'),
('WorkTypeDialX', 2, 'SRV', 'Service'),
('WorkTypeDialX', 3, 'STK', 'Inspection'),
('AccountTypeX', 1, 'CASH', 'Cash'),
('AccountTypeX', 2, 'BANK', 'Bank'),
('AttributeX', 1, 'LOAD', 'Load index'),
('AttributeX', 2, 'SPEED', 'Speed index'),
('ContactBranchInfoDialX', 2, 'PRG', 'Prague branch'),
('ContactUserActiveDialX', 1, 'demo', 'Demo user'),
('ContactUserFullDialX', 1, 'demo', 'Demo user'),
('DocCancelReasonTypeX', 1, 'CUST', 'Customer request'),
('DocContactRoleTypeX', 1, 'CUSTOMER', 'Customer'),
('DocContactRoleTypeX', 2, 'VEHICLE', 'Vehicle'),
('DocDateTypeX', 10010, 'VAT', 'VAT date'),
('DocDateTypeX', 10020, 'DUE', 'Due date'),
('DocDiscountTypeX', 1, 'PCT', 'Percent'),
('DocNumberTypeX', 1, 'SO', 'Service order'),
('DocPriceTypeX', 1, 'NET', 'Without VAT'),
('DocPriceTypeX', 2, 'GROSS', 'With VAT'),
('DocTextTypeX', 1, 'HEAD', 'Header'),
('DocTextTypeX', 2, 'FOOT', 'Footer'),
('FlowDiscountTypeX', 1, 'PCT', 'Percent'),
('FlowPriceTypeX', 1, 'LIST', 'Price list'),
('FlowPriceTypeX', 2, 'MANUAL', 'Manual'),
('ObjectContactTypeX', 1001, 'COMPANY', 'Company'),
('ObjectContactTypeX', 1003, 'PERSON', 'Person'),
('ObjectContactTypeX', 1200, 'VEHICLE', 'Vehicle'),
('PartnerAnonymousX', 4, 'ANON', 'Anonymous customer'),
('PaymentTypeX', 1, 'CASH', 'Cash'),
('PaymentTypeX', 2, 'CARD', 'Card'),
('PaymentTypeX', 3, 'TRANSFER', 'Bank transfer'),
('PayTypeX', 1, 'NOW', 'Paid at once'),
('PayTypeX', 2, 'INVOICE', 'Invoice'),
('PositionX', 1, 'FL', 'Front left'),
('PositionX', 2, 'FR', 'Front right'),
('PositionX', 3, 'RL', 'Rear left'),
('PositionX', 4, 'RR', 'Rear right'),
('TaxDialX', 1, '21', '21 %'),
('TaxDialX', 2, '12', '12 %'),
('TaxDialX', 3, '0', '0 %'),
('TaxTypeX', 1, 'DOM', 'Domestic'),
('TaxTypeX', 2, 'EU', 'EU reverse charge');
INSERT INTO Country (ID, Code, Name, EU) VALUES
(203, 'CZ', 'Czech Republic', 1), (703, 'SK', 'Slovakia', 1), (276, 'DE', 'Germany', 1), (40, 'AT', 'Austria', 1),
(616, 'PL', 'Poland', 1), (756, 'CH', 'Switzerland', 0), (826, 'GB', 'United Kingdom', 0), (804, 'UA', 'Ukraine', 0);
INSERT INTO Currency (ID, Code, Name, SG) VALUES (1, 'CZK', 'Czech koruna', 'Kč'), (2, 'EUR', 'Euro', '€');
INSERT INTO ContactLocation (ID, Code, Name) VALUES (1, 'A-01', 'Rack A, shelf 1'), (2, 'A-02', 'Rack A, shelf 2'), (3, 'B-01', 'Rack B, shelf 1');
INSERT INTO ContactWebShopSetting (ID, Code, Name) VALUES (1, 'tyreto.cz', 'Tyreto CZ'), (2, 'tyreservice.eu', 'Tyre service EU');
INSERT INTO ContactBranchInfo (ID, Code, Name, IDCatalogDefault) VALUES (2, 'PRG', 'Prague branch', 1);
INSERT INTO Store (ID, Code, Name, StoreTypeCode, StoreTypeName) VALUES (1, 'MAIN', 'Main store', 'INTERNAL', 'Own store'), (2, 'SUPP', 'Supplier store', 'SUPPLIEREXTERNAL', 'Supplier external store');
INSERT INTO WorkSourceType (ID, Code, Name, IDParent) VALUES (2000, 'INHOUSE', 'In-house', NULL), (2010, 'BAY', 'Work bay', 2000), (2020, 'MECH', 'Mechanic', 2000), (3000, 'EXTERNAL', 'External', NULL);
INSERT INTO WorkSource (ID, Code, Name, IDWorkSourceType, IDState, IDWorkTypeList) VALUES
(1, 'BAY1', 'Bay 1', 2010, 0, '1,2'), (2, 'BAY2', 'Bay 2', 2010, 0, '1,2,3'), (3, 'PETR', 'Petr Novy', 2020, 0, '2,3'), (4, 'OLD', 'Old bay', 2010, -1, '1'), (5, 'EXT', 'Partner garage', 3000, 0, '2');
INSERT INTO VehicleModelSerie (ID, Code, Name, IDVehicleBrand) VALUES (1, 'OCT', 'Octavia', 1), (2, 'FAB', 'Fabia', 1), (3, 'GOLF', 'Golf', 2), (4, 'FOC', 'Focus', 3);
INSERT INTO VehicleModel (ID, Code, Name, IDVehicleModelSerie) VALUES (1, 'OCT3', 'Octavia III', 1), (2, 'OCT4', 'Octavia IV', 1), (3, 'FAB3', 'Fabia III', 2), (4, 'GOLF8', 'Golf 8', 3), (5, 'FOC4', 'Focus IV', 4);

-- Demo records: the signed-in user's owner (1) and branch (2), the anonymous customer (4),
-- customers and a vehicle.
INSERT INTO User (IDUser, Name, IDOwner, IDBranch) VALUES (1, 'demo', 1, 2);
INSERT INTO Contact (IDContact, IDObjectType, Name, NumID, VATNum, IDCountry, IDLegalForm, Street, City, ZIP) VALUES
(1, 1001, 'Demo Tyres s.r.o.', '11111111', 'CZ11111111', 203, 101, 'Hlavni 1', 'Praha', '11000'),
(2, 1001, 'Demo Tyres - Prague branch', NULL, NULL, 203, NULL, 'Hlavni 1', 'Praha', '11000'),
(10, 1001, 'Novak Transport s.r.o.', '27074358', 'CZ27074358', 203, 101, 'Dlouha 5', 'Brno', '60200');
INSERT INTO Contact (IDContact, IDObjectType, Name, FirstName, LastName, IDGenderType) VALUES
(4, 1003, 'Anonymous customer', NULL, NULL, NULL),
(11, 1003, 'Jana Svobodova', 'Jana', 'Svobodova', 2);
INSERT INTO Contact (IDContact, IDObjectType, Name, SPZ, IDVehicleBrand, IDVehicleModelSerie, IDVehicleModel, IDVehicleKind, IDRegistrationCountry, KMState) VALUES
(20, 1200, '1AB2345', '1AB2345', 1, 1, 2, 1, 203, 125000);
INSERT INTO Partner (IDPartner, IDContact, IDObjectType, Selected) VALUES (1, 4, 3010, 1), (2, 10, 3010, 1), (3, 11, 3010, 1), (4, 20, 3200, 1);
INSERT INTO PartnerLink (IDPartner, IDPartnerLinked, IDPartnerLinkType) VALUES (4, 2, 3201);

-- Area C: items, the SERVICE sortiment (30136) with its groups and service items, their parts and
-- prices in CZK (1) and EUR (2). OSTZB and OSTSL are the general article and service.
INSERT INTO Item (IDItem, IDObjectType, ItemCode, ItemName, IDUnit, OptimalAmount) VALUES
(30001, 2100, 'OSTZB', 'General article', 1, NULL), (30002, 2100, 'OSTSL', 'General service', 2, NULL),
(30011, 2110, 'PREZ', 'Tyre change', 1, 4), (30012, 2110, 'VYVAZ', 'Wheel balancing', 1, 4),
(30013, 2110, 'GEO', 'Wheel alignment', 3, 1), (30014, 2110, 'CIST', 'Čištění kol', 1, 4),
(30015, 2110, 'DUSIK', 'Nitrogen filling', 1, 4), (30016, 2110, 'DISK', 'Rim repair', 1, 0);
INSERT INTO ItemSortiment (ID, IDParent, Name, ImageFileName, IDItem) VALUES
(30136, NULL, 'Service', NULL, NULL),
(30137, 30136, 'Tyres', 'tyres.png', NULL), (30138, 30136, 'Chassis', 'chassis.png', NULL), (30139, 30136, 'Cleaning', NULL, NULL),
(30140, 30137, 'Tyre change', NULL, 30011), (30141, 30137, 'Wheel balancing', NULL, 30012), (30142, 30137, 'Extras', NULL, NULL),
(30143, 30142, 'Nitrogen filling', NULL, 30015), (30144, 30138, 'Wheel alignment', NULL, 30013), (30145, 30138, 'Rim repair', NULL, 30016),
(30146, 30139, 'Čištění kol', NULL, 30014);
INSERT INTO ItemService (IDItem, IDItemServiceKind) VALUES (30002, 1), (30011, 1), (30012, 1), (30013, 1), (30014, 1), (30015, 2), (30016, 1);
INSERT INTO ItemProp (IDItem, Property, Value) VALUES (30011, 'Duration', '20 min'), (30011, 'Largest rim', '22"');
INSERT INTO ItemText (IDItem, TextType, Text) VALUES (30011, 'SHORT', 'Tyre change'), (30011, 'WEB', 'Tyre change on four wheels, fitting included');
INSERT INTO ObjectAttributeTree (IDObject, Attribute, Value) VALUES (30011, 'Vehicle kind', 'Passenger car');
INSERT INTO PriceListItemDetail (IDItem, Price, IDPriceRoundValue) VALUES (30011, 150, 2), (30012, 90, 2);
INSERT INTO ItemPrice (IDItem, IDCurrency, Price) VALUES
(30011, 1, 150), (30011, 2, 6.5), (30012, 1, 90), (30012, 2, 4), (30013, 1, 990), (30013, 2, 40),
(30014, 1, 50), (30014, 2, 2), (30015, 1, 30), (30015, 2, 1.2), (30016, 1, 400), (30016, 2, 16);

-- Area D: the disposal item and tyre items (goods, object type 2000) with their indexes, the
-- branch catalog's sortiment 8S, and a service order of customer 10 for vehicle 20: tyre change
-- with its work source, tyres shipped by the supplier, and the vehicle's tyres in the wheel store.
INSERT INTO Dial (DialCode, ID, Code, Name) VALUES ('ObjectTypeX', 2000, 'GOODS', 'Goods item');
INSERT INTO Item (IDItem, IDObjectType, ItemCode, ItemName, IDUnit, OptimalAmount) VALUES
(50001, 2110, 'LIKV', 'Tyre disposal', 1, NULL), (50011, 2000, 'MI2055516V', 'Michelin Primacy 4 205/55 R16 91V', 1, NULL),
(50012, 2000, 'CO2055516V', 'Continental PremiumContact 6 205/55 R16 94V', 1, NULL), (50013, 2000, 'CO2055516H', 'Continental WinterContact TS 870 205/55 R16 91H', 1, NULL),
(50014, 2000, 'NO2055516T', 'Nokian Hakka Van 205/55 R16 100T', 1, NULL), (50015, 2000, 'MI2254517W', 'Michelin Pilot Sport 5 225/45 R17 94W', 1, NULL);
INSERT INTO ItemPrice (IDItem, IDCurrency, Price) VALUES (50001, 1, 60), (50011, 1, 2500), (50012, 1, 2700), (50013, 1, 2900), (50014, 1, 3100), (50015, 1, 3900);
INSERT INTO ItemPneu (IDItem, Width, Profile, Diameter, BrandModel, IndexKg, IndexSpeed) VALUES
(50011, '205', '55', '16', 'Michelin Primacy 4', '91', 'V'), (50012, '205', '55', '16', 'Continental PremiumContact 6', '94', 'V'),
(50013, '205', '55', '16', 'Continental WinterContact TS 870', '91', 'H'), (50014, '205', '55', '16', 'Nokian Hakka Van', '100', 'T'),
(50015, '225', '45', '17', 'Michelin Pilot Sport 5', '94', 'W');
INSERT INTO ItemPneuPropValue (PropCode, Code, Name) VALUES
('IndexKg', '91', '91'), ('IndexKg', '94', '94'), ('IndexKg', '100', '100'),
('INDEX', 'H', '210 km/h (H)'), ('INDEX', 'T', '190 km/h'), ('INDEX', 'V', '240 km/h (V)'), ('INDEX', 'W', '270 km/h (W)');
INSERT INTO Hierarchy (ID, IDCatalog, IDHierarchyType, FullCode, Name) VALUES (30136, 1, 30, '8S', 'Service');
INSERT INTO OrderOut (IDDoc, IDDocType, DocNumber, IDOwner, IDBranch, IDState, IDUserCreate, CreateTime, IDOrderingType, IDCurrency, IDTaxRule, IDCustomer, IDCustomerObjectType,
    CustomerName, IDVehicle, VehicleSPZ) VALUES
(50000, 10003, 'SO202600001', 1, 2, 0, 1, '2026-11-20 09:00:00', 10, 1, 1, 10, 1001, 'Novak Transport s.r.o.', 20, '1AB2345');
INSERT INTO DocDate (IDDoc, IDDocDateType, Date) VALUES (50000, 10010, '2026-11-20 00:00:00'), (50000, 10020, '2026-11-20 00:00:00');
INSERT INTO OrderOutFlow (ID, IDDoc, RowNumber, IDItem, ItemCode, ItemName, Amount, AmountBackorder, Price, IDStore, B2CFlowStateCode, IsFlowWorkSourceRelevant) VALUES
(50101, 50000, 1, 30011, 'PREZ', 'Tyre change', 4, 0, 150, NULL, NULL, 1),
(50102, 50000, 2, 50011, 'MI2055516V', 'Michelin Primacy 4 205/55 R16 91V', 4, 4, 2500, 2, 'Shipped', 0);
INSERT INTO FlowWorkSource (IDFlow, IDWorkSource) VALUES (50101, 1);
INSERT INTO StoreExternal (ID, IDContactVehicle, IDStoreExternalType, IDSeason, PneuDimension, PneuBrandModel, ItemDiscTypeCode, TreadDepth, IDContactLocation, IDDoc) VALUES
(50201, 20, 10, 2, '205/55 R16 91H', 'Continental WinterContact TS 870', 'AL', 6.5, 1, 50000), (50202, 20, 10, 2, '205/55 R16 91H', 'Continental WinterContact TS 870', 'AL', 6.5, 1, 50000),
(50203, 20, 10, 2, '205/55 R16 91H', 'Continental WinterContact TS 870', 'AL', 3, 1, 50000), (50204, 20, 10, 2, '205/55 R16 91H', 'Continental WinterContact TS 870', 'AL', 3, 1, 50000),
(50205, 20, 20, 1, '205/55 R16 94V', 'Continental PremiumContact 6', 'AL', 5, NULL, 50000), (50206, 20, 20, 1, '205/55 R16 94V', 'Continental PremiumContact 6', 'AL', 5, NULL, 50000),
(50207, 20, 20, 1, '205/55 R16 94V', 'Continental PremiumContact 6', 'AL', 5, NULL, 50000), (50208, 20, 20, 1, '205/55 R16 94V', 'Continental PremiumContact 6', 'AL', 5, NULL, 50000);

-- Area E: order 50000 waits (work flag 1) for its tyre change on bay 1, planned on 20 Nov 2026
-- 10-11; a simple plan (no order) books mechanic 3 for training 13-15 the same day.
UPDATE OrderOut SET IDContactWebShopSetting = 1 WHERE IDDoc = 50000;
UPDATE OrderOut SET Flag = 1, DocNote = 'Customer waits', VehicleDriverName = 'Petr Novak', VehicleDriverPhone = '+420 601 111 222' WHERE IDDoc = 50000;
INSERT INTO WorkRequirement (IDWorkRequirement, IDDoc, RowNumber, IDState, Note) VALUES (1, NULL, NULL, 0, NULL), (50301, 50000, 1, 0, NULL);
INSERT INTO WorkPlan (IDWorkPlan, IDWorkRequirement, IDWorkType, IDWorkSource, WorkCode, WorkName, Description, DateTimeFrom, DateTimeTill, IDState) VALUES
(1, 1, 2, 3, 'SRV', 'Training', 'Mechanic training', '2026-11-20 13:00:00', '2026-11-20 15:00:00', 0),
(50311, 50301, 1, 1, 'MNT', 'Tyre change', NULL, '2026-11-20 10:00:00', '2026-11-20 11:00:00', 0);
