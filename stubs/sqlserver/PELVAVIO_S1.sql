-- Seed of the SQL Server stand-in's database PELVAVIO_S1 (articles and boxes): plain test data.
CREATE TABLE Articles (Id INTEGER, Description TEXT, Weight REAL);
INSERT INTO Articles VALUES (10, 'Documents', 0.5);
INSERT INTO Articles VALUES (11, 'Spare parts', 12.75);
INSERT INTO Articles VALUES (12, NULL, 3.25);
CREATE TABLE Packages (Id INTEGER, Name TEXT, Volume REAL);
INSERT INTO Packages VALUES (20, 'Small box', 0.02);
INSERT INTO Packages VALUES (21, 'Pallet', NULL);
