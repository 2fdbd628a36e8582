-- SCE management database, schema version 1.1: the entities, their digiTICKET service accounts and
-- the sync settings of the library (parts 001-003).
CREATE TABLE [Metadata] (
    [MetadataId] INT IDENTITY(1,1) PRIMARY KEY,
    [Name] NVARCHAR(100) NOT NULL,
    [Value] NVARCHAR(MAX) NOT NULL,
    [ModifiedDate] DATETIME2 NOT NULL DEFAULT GETUTCDATE(),
    [Active] BIT NOT NULL DEFAULT 1
);
GO
CREATE TABLE [DigiTicketServiceAccount] (
    [DigiTicketServiceAccountId] INT IDENTITY(1,1) PRIMARY KEY,
    [Username] NVARCHAR(256) NOT NULL,
    [Password] NVARCHAR(256) NOT NULL,
    [Active] BIT NOT NULL DEFAULT 1
);
GO
CREATE TABLE [EntitySourceSettings] (
    [EntitySourceSettingsId] INT IDENTITY(1,1) PRIMARY KEY,
    [Version] NVARCHAR(20) NOT NULL,
    [Values] NVARCHAR(MAX) NOT NULL,
    [NamedSecrets] NVARCHAR(MAX) NOT NULL,
    [ModifiedDate] DATETIME2 NOT NULL DEFAULT GETUTCDATE(),
    [Active] BIT NOT NULL DEFAULT 1
);
GO
CREATE TABLE [EntityPartnerSettings] (
    [EntityPartnerSettingsId] INT IDENTITY(1,1) PRIMARY KEY,
    [Version] NVARCHAR(20) NOT NULL,
    [Values] NVARCHAR(MAX) NOT NULL,
    [NamedSecrets] NVARCHAR(MAX) NOT NULL,
    [ModifiedDate] DATETIME2 NOT NULL DEFAULT GETUTCDATE(),
    [Active] BIT NOT NULL DEFAULT 1
);
GO
CREATE TABLE [SyncSourceSettings] (
    [SyncSourceSettingsId] INT IDENTITY(1,1) PRIMARY KEY,
    [SyncSourceType] INT NOT NULL,
    [Values] NVARCHAR(MAX) NOT NULL,
    [ModifiedDate] DATETIME2 NOT NULL DEFAULT GETUTCDATE(),
    [Active] BIT NOT NULL DEFAULT 1
);
GO
CREATE TABLE [SyncPartnerSettings] (
    [SyncPartnerSettingsId] INT IDENTITY(1,1) PRIMARY KEY,
    [SyncPartnerType] INT NOT NULL,
    [Values] NVARCHAR(MAX) NOT NULL,
    [ModifiedDate] DATETIME2 NOT NULL DEFAULT GETUTCDATE(),
    [Active] BIT NOT NULL DEFAULT 1
);
GO
-- A new entity is inactive until it is switched on; LastCheckedDate stays NULL until its first run.
CREATE TABLE [Entity] (
    [EntityId] INT IDENTITY(1,1) PRIMARY KEY,
    [Name] NVARCHAR(100) NOT NULL UNIQUE,
    [DigiTicketServiceAccountId] INT NULL,
    [SubmittingAgencyName] NVARCHAR(256) NULL,
    [Ori] NVARCHAR(20) NULL,
    [SubmittingSystemId] NVARCHAR(256) NULL,
    [SubmittingSystemPassword] NVARCHAR(256) NULL,
    [RequestUserId] NVARCHAR(256) NULL,
    [ConnectionStringSettingName] NVARCHAR(256) NULL,
    [DigiTicketUrl] NVARCHAR(2048) NULL,
    [DigiTicketExporter] NVARCHAR(256) NULL,
    [LastCheckedDate] DATETIME2 NULL,
    [Active] BIT NOT NULL DEFAULT 0,
    [SyncSourceType] INT NULL,
    [SyncPartnerType] INT NULL,
    [EntitySourceSettingsId] INT NULL REFERENCES [EntitySourceSettings] ([EntitySourceSettingsId]),
    [EntityPartnerSettingsId] INT NULL REFERENCES [EntityPartnerSettings] ([EntityPartnerSettingsId]),
    [DatabaseName] NVARCHAR(128) NULL,
    [CheckStartDate] DATETIME2 NULL
);
GO
INSERT INTO [Metadata] ([Name], [Value]) VALUES (N'SchemaVersion', N'1.1');
GO
