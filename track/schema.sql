-- The tables and columns that track reads and writes (T-SQL).
CREATE TABLE department (
    idDepartment uniqueidentifier NOT NULL PRIMARY KEY,
    name nvarchar(100),
    deletedAt datetime
);

CREATE TABLE Employees (
    idEmployees uniqueidentifier NOT NULL PRIMARY KEY,
    number int NOT NULL,
    name nvarchar(100),
    rhEmployeeNumber nvarchar(50),
    price nvarchar(20),
    idDepartment uniqueidentifier,
    enable bit NOT NULL DEFAULT 1,
    typeOfApproval int NOT NULL DEFAULT 0,
    deletedAt datetime
);

CREATE TABLE Users (
    idUsers uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployees uniqueidentifier,
    allSectorsAvailable bit,
    notAppearOnSectorsAddMovements bit,
    deletedAt datetime
);

CREATE TABLE Devices (
    idDevices uniqueidentifier NOT NULL PRIMARY KEY,
    serialNumber nvarchar(100),
    deletedAt datetime
);

CREATE TABLE MovimentsType (
    idMovimentsType uniqueidentifier NOT NULL PRIMARY KEY,
    deletedAt datetime
);

CREATE TABLE Moviments (
    idMoviments uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployee uniqueidentifier NOT NULL,
    date datetime NOT NULL,
    workCode nvarchar(50),
    movimentType uniqueidentifier,
    device uniqueidentifier,
    idUser uniqueidentifier,
    isTimeMoviment bit,
    ignored bit NOT NULL DEFAULT 0,
    approved bit,
    approvedBySuperior bit NOT NULL DEFAULT 0,
    updatedAt datetime,
    deletedAt datetime
);

CREATE TABLE CostCenter (
    idCostCenter uniqueidentifier NOT NULL PRIMARY KEY,
    code nvarchar(50),
    deletedAt datetime
);

CREATE TABLE TaskManagementProfile (
    idTaskManagementProfile uniqueidentifier NOT NULL PRIMARY KEY,
    deletedAt datetime
);

CREATE TABLE TaskManagement (
    idTaskManagement uniqueidentifier NOT NULL PRIMARY KEY,
    code nvarchar(50),
    codeAuxiliar nvarchar(50),
    name nvarchar(200),
    nameDevice nvarchar(100),
    observations nvarchar(1000),
    idCostCenter uniqueidentifier,
    idTaskManagementProfile uniqueidentifier,
    idMachine uniqueidentifier,
    idParent uniqueidentifier,
    active bit NOT NULL DEFAULT 1,
    sendedEticadata bit NOT NULL DEFAULT 0,
    createdAt datetime,
    updatedAt datetime,
    deletedAt datetime
);

CREATE TABLE EmployeesTaskManagement (
    idEmployeesTaskManagement uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployees uniqueidentifier NOT NULL,
    idTaskManagement uniqueidentifier NOT NULL,
    deletedAt datetime
);

CREATE TABLE Sectors (
    idSectors uniqueidentifier NOT NULL PRIMARY KEY,
    number int NOT NULL,
    name nvarchar(100),
    active bit NOT NULL DEFAULT 1,
    lastSector bit NOT NULL DEFAULT 0,
    codeEticadata nvarchar(50),
    deletedAt datetime
);

CREATE TABLE SectorsDependent (
    idSectorsDependent uniqueidentifier NOT NULL PRIMARY KEY,
    idSectorsMain uniqueidentifier NOT NULL,
    idSectorsSecondary uniqueidentifier NOT NULL,
    deletedAt datetime
);

CREATE TABLE UsersSectors (
    idUsersSectors uniqueidentifier NOT NULL PRIMARY KEY,
    idUsers uniqueidentifier NOT NULL,
    idSectors uniqueidentifier NOT NULL,
    deletedAt datetime
);

CREATE TABLE Machines (
    idMachines uniqueidentifier NOT NULL PRIMARY KEY,
    code nvarchar(50),
    name nvarchar(100),
    price nvarchar(20),
    active bit NOT NULL DEFAULT 1,
    canWorkWithoutEmployee bit NOT NULL DEFAULT 0,
    deletedAt datetime
);

CREATE TABLE SectorsMachines (
    idSectorsMachines uniqueidentifier NOT NULL PRIMARY KEY,
    idSectors uniqueidentifier NOT NULL,
    idMachines uniqueidentifier NOT NULL,
    deletedAt datetime
);

CREATE TABLE TaskManagementSectors (
    idTaskManagementSectors uniqueidentifier NOT NULL PRIMARY KEY,
    idTaskManagement uniqueidentifier NOT NULL,
    idSectors uniqueidentifier NOT NULL,
    orderSectors int NOT NULL DEFAULT 0,
    done bit NOT NULL DEFAULT 0,
    isAvailable bit NOT NULL DEFAULT 1,
    createdAt datetime,
    updatedAt datetime,
    deletedAt datetime
);

CREATE TABLE TaskManagementEmployeesOrMachinesMovements (
    idTaskManagementEmployeesOrMachinesMovements uniqueidentifier NOT NULL PRIMARY KEY,
    idTaskManagement uniqueidentifier NOT NULL,
    idSectors uniqueidentifier NOT NULL,
    idEmployees uniqueidentifier,
    idMachines uniqueidentifier,
    startDate datetime,
    endDate datetime,
    done bit NOT NULL DEFAULT 0,
    idEmployeesThatStarted uniqueidentifier,
    idEmployeesThatFinished uniqueidentifier,
    onBreak bit NOT NULL DEFAULT 0,
    approved bit NOT NULL DEFAULT 0,
    normalHours datetime,
    extraHours datetime,
    breakHours datetime,
    driveHours datetime,
    observations nvarchar(1000),
    createdAt datetime,
    updatedAt datetime,
    deletedAt datetime
);

CREATE TABLE TaskManagementProduction (
    idTaskManagementProduction uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployees uniqueidentifier NOT NULL,
    startDate datetime NOT NULL,
    deletedAt datetime
);

CREATE TABLE Absences (
    idAbsences uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployees uniqueidentifier NOT NULL,
    date datetime NOT NULL,
    code nvarchar(50),
    minutes int NOT NULL,
    justified bit NOT NULL DEFAULT 1,
    deletedAt datetime
);

CREATE TABLE Vacations (
    idVacations uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployees uniqueidentifier NOT NULL,
    date datetime NOT NULL,
    code nvarchar(50),
    minutes int NOT NULL,
    deletedAt datetime
);

CREATE TABLE ExtraHours (
    idExtraHours uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployees uniqueidentifier NOT NULL,
    date datetime NOT NULL,
    code nvarchar(50),
    minutes int NOT NULL,
    deletedAt datetime
);
