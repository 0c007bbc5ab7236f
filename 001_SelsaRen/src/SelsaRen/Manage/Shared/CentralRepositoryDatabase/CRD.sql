-- Schema of the central repository database (CRD) at version 2. Connections, jobs and policies
-- are each kept as one encrypted DataContract blob a row.
CREATE TABLE CrdVersion (Version INT NOT NULL);
CREATE TABLE Connections (Id INT IDENTITY(1,1) PRIMARY KEY, Data VARBINARY(MAX) NOT NULL);
CREATE TABLE Jobs (Id INT IDENTITY(1,1) PRIMARY KEY, Data VARBINARY(MAX) NOT NULL);
CREATE TABLE Policies (Id INT IDENTITY(1,1) PRIMARY KEY, Data VARBINARY(MAX) NOT NULL);
INSERT INTO CrdVersion (Version) VALUES (2);
