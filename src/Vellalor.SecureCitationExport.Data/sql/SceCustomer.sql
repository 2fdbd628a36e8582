-- SCE customer database (one per entity), schema version 1.2: the citations, the requests and
-- responses exchanged with the partner (BCA eCharging) and the process statuses they map to.
CREATE TABLE [Metadata] (
    [MetadataId] INT IDENTITY(1,1) PRIMARY KEY,
    [Name] NVARCHAR(100) NOT NULL,
    [Value] NVARCHAR(MAX) NOT NULL,
    [ModifiedDate] DATETIME2 NOT NULL DEFAULT GETUTCDATE(),
    [Active] BIT NOT NULL DEFAULT 1
);
GO
-- BcaStatusType is kept by name; SceStatusType and SceStatusCategory by number.
CREATE TABLE [ProcessStatus] (
    [ProcessStatusId] INT IDENTITY(1,1) PRIMARY KEY,
    [BcaStatusType] NVARCHAR(50) NULL,
    [DigiTicketParameterKey] NVARCHAR(100) NULL,
    [SceStatusType] INT NULL,
    [SceStatusCategory] INT NULL,
    [SourceStatus] NVARCHAR(256) NULL,
    [PartnerStatus] NVARCHAR(256) NULL,
    [ModifiedDate] DATETIME2 NOT NULL DEFAULT GETUTCDATE(),
    [Active] BIT NOT NULL DEFAULT 1
);
GO
CREATE TABLE [Citation] (
    [CitationId] INT IDENTITY(1,1) PRIMARY KEY,
    [IncidentId] INT NOT NULL,
    [TicketId] INT NOT NULL,
    [CitationNumber] NVARCHAR(100) NOT NULL,
    [BcaChargingId] NVARCHAR(50) NULL,
    [ProcessStatusId] INT NULL REFERENCES [ProcessStatus] ([ProcessStatusId]),
    [LastErrorMessage] NVARCHAR(MAX) NULL,
    [IsSynced] BIT NOT NULL DEFAULT 0,
    [ModifiedDate] DATETIME2 NOT NULL DEFAULT GETUTCDATE(),
    [Active] BIT NOT NULL DEFAULT 1
);
GO
CREATE TABLE [SceRequest] (
    [SceRequestId] INT IDENTITY(1,1) PRIMARY KEY,
    [IncidentId] INT NULL,
    [TicketId] INT NULL,
    [SchemaVersion] NVARCHAR(20) NULL,
    [RequestCategory] NVARCHAR(50) NULL,
    [EventName] NVARCHAR(100) NULL,
    [EventQualifier] NVARCHAR(50) NULL,
    [SubmittingEntityOri] NVARCHAR(20) NULL,
    [SubmittingEntityDeviceId] NVARCHAR(100) NULL,
    [RequestCreatedDateTime] DATETIME2 NULL,
    [RequestEntityName] NVARCHAR(256) NULL,
    [RequestEntityOri] NVARCHAR(20) NULL,
    [RequestEntityDeviceId] NVARCHAR(100) NULL,
    [RequestEntityApplicationVersion] NVARCHAR(50) NULL,
    [RequestUserId] NVARCHAR(256) NULL,
    [WsaRoutingInfoTo] NVARCHAR(2048) NULL,
    [WsaRoutingInfoAction] NVARCHAR(2048) NULL,
    [WsaMessageId] NVARCHAR(256) NULL,
    [BcaCorrelationId] NVARCHAR(256) NULL,
    [MessageTrackingId] NVARCHAR(256) NULL,
    [RemoteCitationId] NVARCHAR(50) NULL,
    [RequestDetailsJson] NVARCHAR(MAX) NULL
);
GO
CREATE TABLE [SceResponse] (
    [SceResponseId] INT IDENTITY(1,1) PRIMARY KEY,
    [ResponseDate] DATETIME2 NULL,
    [MessageTrackingId] NVARCHAR(256) NULL,
    [RemoteCitationId] NVARCHAR(50) NULL,
    [ResponseDetailsJson] NVARCHAR(MAX) NULL
);
GO
CREATE TABLE [EChargingResponse] (
    [EChargingResponseId] INT IDENTITY(1,1) PRIMARY KEY,
    [StatusCode] NVARCHAR(50) NULL,
    [StatusDescription] NVARCHAR(MAX) NULL,
    [MessageId] NVARCHAR(256) NULL,
    [ResponseDate] DATETIME2 NULL
);
GO
CREATE TABLE [EChargingCitationStatus] (
    [EChargingCitationStatusId] INT IDENTITY(1,1) PRIMARY KEY,
    [EChargingResponseId] INT NULL REFERENCES [EChargingResponse] ([EChargingResponseId]),
    [EChargingCitationId] INT NOT NULL,
    [Status] NVARCHAR(256) NULL,
    [CourtCaseNumber] NVARCHAR(100) NULL,
    [ErrorMessage] NVARCHAR(MAX) NULL
);
GO
CREATE TABLE [EChargingServiceMessage] (
    [EChargingServiceMessageId] INT IDENTITY(1,1) PRIMARY KEY,
    [EChargingResponseId] INT NULL REFERENCES [EChargingResponse] ([EChargingResponseId]),
    [MessageLevel] NVARCHAR(20) NOT NULL,
    [Code] NVARCHAR(50) NULL,
    [Field] NVARCHAR(256) NULL,
    [FieldIndex] NVARCHAR(20) NULL,
    [Text] NVARCHAR(MAX) NULL
);
GO
INSERT INTO [Metadata] ([Name], [Value]) VALUES (N'SchemaVersion', N'1.2');
GO
-- One status per BcaStatusType. DigiTicketParameterKey and SourceStatus are the digiTICKET status
-- keys; PartnerStatus is the BCA status text matched by the library (StatusCategory 1 = Status,
-- 2 = Error; StatusType 1 Pending, 2 Rejected, 3 Accepted, 4 Deleted, 5 CancelSubmission,
-- 98 Unknown, 99 SceSubmissionError).
INSERT INTO [ProcessStatus] ([BcaStatusType], [DigiTicketParameterKey], [SceStatusType], [SceStatusCategory], [SourceStatus], [PartnerStatus]) VALUES
    (N'Pending', N'SCE_PENDING', 1, 1, N'SCE_PENDING', N'Submitted to BCA'),
    (N'RejectedByBca', N'SCE_REJECTED_BY_BCA', 2, 1, N'SCE_REJECTED_BY_BCA', N'Rejected by BCA'),
    (N'RejectedByJudge', N'SCE_REJECTED_BY_JUDGE', 2, 1, N'SCE_REJECTED_BY_JUDGE', N'Rejected by Judge'),
    (N'RejectedByMncis', N'SCE_REJECTED_BY_MNCIS', 2, 1, N'SCE_REJECTED_BY_MNCIS', N'Rejected by MNCIS'),
    (N'AcceptedByMncis', N'SCE_ACCEPTED_BY_MNCIS', 3, 1, N'SCE_ACCEPTED_BY_MNCIS', N'Accepted by MNCIS'),
    (N'Unknown', N'SCE_UNKNOWN', 98, 1, N'SCE_UNKNOWN', N'Unknown'),
    (N'Deleted', N'SCE_DELETED', 4, 2, N'SCE_DELETED', N'Citation ID does not exist in eCharging'),
    (N'SceSubmissionError', N'SCE_SUBMISSION_ERROR', 99, 2, N'SCE_SUBMISSION_ERROR', N'SCE Submission Error'),
    (N'CancelSubmission', N'SCE_CANCEL_SUBMISSION', 5, 1, N'SCE_CANCEL_SUBMISSION', N'Cancel Submission');
GO
