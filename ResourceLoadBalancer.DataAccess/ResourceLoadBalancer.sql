-- The database that ResourceLoadBalancerDataClasses.cs maps and ResourceLoadBalancerService uses.
CREATE TABLE Resources (
    hash VARCHAR(32) NOT NULL PRIMARY KEY,
    sizeInBytes BIGINT NOT NULL
);

CREATE TABLE ResourcesURIs (
    id BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    resourceHash VARCHAR(32) NOT NULL,
    Uri NVARCHAR(4000) NOT NULL,
    hostName VARCHAR(256) NOT NULL,
    uriHash VARCHAR(32) NOT NULL,
    owner VARCHAR(128) NOT NULL,
    lastModifiedDate SMALLDATETIME NOT NULL,
    createdDate SMALLDATETIME NOT NULL,
    inventoryDate SMALLDATETIME NOT NULL
);

-- Service Broker: the message and contract every queue uses, and the fixed SharePoint queues.
CREATE MESSAGE TYPE ScannedResourceURI VALIDATION = WELL_FORMED_XML;

CREATE CONTRACT ScannedResourceURIContract (ScannedResourceURI SENT BY INITIATOR);

CREATE QUEUE SendScannedSharePointResourceURIQueue;

CREATE QUEUE ReceiveScannedSharePointResourceURIQueue;

CREATE SERVICE SendScannedSharePointResourceURIService ON QUEUE SendScannedSharePointResourceURIQueue (ScannedResourceURIContract);

CREATE SERVICE ReceiveScannedSharePointResourceURIService ON QUEUE ReceiveScannedSharePointResourceURIQueue (ScannedResourceURIContract);
