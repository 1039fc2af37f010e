CREATE TABLE Users (
    UserLoginName nvarchar(50) NOT NULL,
    UserGroupName nvarchar(50) NOT NULL,
    UserCustomerID nvarchar(20) NOT NULL,
    UserAdministrator bit NOT NULL,
    UserDecisionMaker bit NOT NULL,
    UserHandler bit NOT NULL
);
CREATE TABLE Debits (
    DebitID int NOT NULL PRIMARY KEY,
    DebitAmount float NOT NULL
);
CREATE TABLE Inventory (
    InventoryID int NOT NULL PRIMARY KEY,
    InventoryImage nvarchar(200) NULL,
    InventorySerialNumber nvarchar(50) NULL,
    InventoryExternNo nvarchar(50) NULL,
    InventoryActive bit NOT NULL,
    InventoryBlocked bit NOT NULL,
    InventoryType int NOT NULL,
    InventoryUserName nvarchar(50) NULL,
    InventoryCustomerID nvarchar(20) NULL,
    InventoryModification datetime NULL,
    InventoryDebitExist bit NOT NULL,
    InventoryDebitActive bit NOT NULL,
    InventoryDebitID int NULL REFERENCES Debits (DebitID)
);
CREATE TABLE Texts (
    TextLanguageID nvarchar(10) NOT NULL,
    TextPage nvarchar(50) NOT NULL,
    TextKey nvarchar(50) NOT NULL,
    TextValue nvarchar(200) NOT NULL,
    PRIMARY KEY (TextLanguageID, TextPage, TextKey)
);
