-- Seed of the SQL Server stand-in's database PELVAVIO_AB (the address book): plain test data.
CREATE TABLE AddressBook (Id INTEGER, Company TEXT, City TEXT, CreditLimit REAL);
INSERT INTO AddressBook VALUES (1, 'Nordlicht Handel', 'Hamburg', 2500.5);
INSERT INTO AddressBook VALUES (2, 'Cobalt Freight', NULL, 1200.25);
INSERT INTO AddressBook VALUES (3, 'Verde Imports', 'Milano', NULL);
