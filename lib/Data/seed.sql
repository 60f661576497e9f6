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
('StoreExternalTypeX', 20, 'DISCARD', 'Discarded'),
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
