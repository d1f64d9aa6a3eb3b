-- sgvault: repositories, their transactions and trees (PostgreSQL).

CREATE TABLE repositories (
	repid serial PRIMARY KEY,
	name varchar(256) NOT NULL,
	securityenabled boolean NOT NULL DEFAULT false,
	revision bigint NOT NULL DEFAULT 0,
	deleted boolean NOT NULL DEFAULT false
);
CREATE UNIQUE INDEX repositories_name ON repositories (lower(name)) WHERE NOT deleted;

-- Transaction n of a repository makes its revision n. Users live in sgmaster, so the login
-- is kept with the transaction.
CREATE TABLE transactions (
	txid bigserial PRIMARY KEY,
	repid int NOT NULL REFERENCES repositories,
	revision bigint NOT NULL,
	userid int NOT NULL,
	userlogin varchar(64) NOT NULL,
	txdate timestamp NOT NULL DEFAULT now(),
	comment text NOT NULL DEFAULT '',
	UNIQUE (repid, revision)
);

CREATE TABLE fsobjects (
	objid bigserial PRIMARY KEY,
	repid int NOT NULL REFERENCES repositories,
	isfolder boolean NOT NULL
);

-- A version stands in the tree from fromrevision until torevision (NULL: still current).
CREATE TABLE fsobjectversions (
	objverid bigserial PRIMARY KEY,
	objid bigint NOT NULL REFERENCES fsobjects,
	version bigint NOT NULL,
	parentobjid bigint NULL REFERENCES fsobjects,
	name varchar(256) NOT NULL,
	txid bigint NOT NULL REFERENCES transactions,
	fromrevision bigint NOT NULL,
	torevision bigint NULL,
	filelength bigint NOT NULL DEFAULT 0,
	md5 varchar(32) NOT NULL DEFAULT '',
	moddate timestamp NOT NULL DEFAULT now(),
	UNIQUE (objid, version)
);
CREATE INDEX fsobjectversions_parent ON fsobjectversions (parentobjid);

-- Objects branched from another object's version.
CREATE TABLE branchpoints (
	objid bigint NOT NULL REFERENCES fsobjects,
	fromobjid bigint NOT NULL REFERENCES fsobjects,
	fromobjversion bigint NOT NULL,
	txid bigint NOT NULL REFERENCES transactions
);
