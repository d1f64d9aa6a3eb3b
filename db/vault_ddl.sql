CREATE DATABASE sgvault
GO
USE sgvault
GO
-- sgvault: repositories, their transactions and trees (PostgreSQL).

CREATE TABLE repositories (
	repid serial PRIMARY KEY,
	name varchar(256) NOT NULL,
	securityenabled boolean NOT NULL DEFAULT false,
	revision bigint NOT NULL DEFAULT 0,
	checkoutrevision bigint NOT NULL DEFAULT 0,
	deleted boolean NOT NULL DEFAULT false
);
CREATE UNIQUE INDEX repositories_name ON repositories (lower(name)) WHERE NOT deleted;

-- A check-in transaction makes the revision of its own number (txid); a new repository starts
-- at revision 1. Users live in sgmaster, so the login is kept with the transaction.
CREATE TABLE transactions (
	txid bigserial PRIMARY KEY,
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	revision bigint NOT NULL,
	userid int NOT NULL,
	userlogin varchar(64) NOT NULL,
	txdate timestamp NOT NULL DEFAULT now(),
	comment text NOT NULL DEFAULT '',
	UNIQUE (repid, revision)
);

CREATE TABLE fsobjects (
	objid bigserial PRIMARY KEY,
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	isfolder boolean NOT NULL
);

-- A version stands in the tree from fromrevision until torevision (NULL: still current).
CREATE TABLE fsobjectversions (
	objverid bigserial PRIMARY KEY,
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	version bigint NOT NULL,
	parentobjid bigint NULL REFERENCES fsobjects ON DELETE CASCADE,
	name varchar(256) NOT NULL,
	txid bigint NOT NULL REFERENCES transactions ON DELETE CASCADE,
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
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	fromobjid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	fromobjversion bigint NOT NULL,
	txid bigint NOT NULL REFERENCES transactions ON DELETE CASCADE
);

-- Objects held at a version (pinned) from fromrevision until torevision (NULL: still pinned).
CREATE TABLE pins (
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	version bigint NOT NULL,
	fromrevision bigint NOT NULL,
	torevision bigint NULL
);

-- The other folders an object is shared into (its first folder is the parentobjid of its
-- versions), from fromrevision until torevision (NULL: still shared there).
CREATE TABLE sharelinks (
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	parentobjid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	fromrevision bigint NOT NULL,
	torevision bigint NULL
);

-- Extended properties of objects, each standing from the object's version fromversion on.
CREATE TABLE extproperties (
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	fromversion bigint NOT NULL,
	name varchar(256) NOT NULL,
	value text NOT NULL,
	PRIMARY KEY (objid, fromversion, name)
);

-- The content of each file version.
CREATE TABLE filecontents (
	objverid bigint PRIMARY KEY REFERENCES fsobjectversions ON DELETE CASCADE,
	content bytea NOT NULL
);

-- Objects that a transaction being committed moves, renames or deletes. They are written on
-- a connection of their own while the transaction holds its repository's row locked, so they
-- keep no key to it.
CREATE TABLE pendingtxobjects (
	repid int NOT NULL,
	txid bigint NOT NULL,
	objid bigint NOT NULL
);

-- Files checked out, by whom and on which host (locktype 1: shared, 2: exclusive). Each change
-- of a repository's check-outs counts up its checkoutrevision, which the rows it wrote keep
-- as listrevision; ended check-outs are kept as releases.
CREATE TABLE checkouts (
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	userid int NOT NULL,
	userlogin varchar(64) NOT NULL DEFAULT '',
	hostname varchar(256) NOT NULL DEFAULT '',
	reppath varchar(4096) NOT NULL DEFAULT '',
	localpath varchar(4096) NOT NULL DEFAULT '',
	folderid bigint NOT NULL DEFAULT 0,
	locktype int NOT NULL DEFAULT 2,
	comment text NOT NULL DEFAULT '',
	miscinfo text NOT NULL DEFAULT '',
	checkouttime timestamp NOT NULL DEFAULT now(),
	listrevision bigint NOT NULL DEFAULT 0,
	PRIMARY KEY (objid, userid)
);

CREATE TABLE checkoutreleases (
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	userlogin varchar(64) NOT NULL,
	hostname varchar(256) NOT NULL,
	listrevision bigint NOT NULL
);

-- A label names a version of an object; its items are the versions of the objects under it
-- that it holds, which a promotion moves to another version.
CREATE TABLE labels (
	labelid bigserial PRIMARY KEY,
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	objverid bigint NOT NULL REFERENCES fsobjectversions ON DELETE CASCADE,
	name varchar(256) NOT NULL,
	comment text NOT NULL DEFAULT '',
	userid int NOT NULL,
	userlogin varchar(64) NOT NULL,
	labeldate timestamp NOT NULL DEFAULT now(),
	revision bigint NOT NULL
);

CREATE TABLE labelitems (
	labelid bigint NOT NULL REFERENCES labels ON DELETE CASCADE,
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	objverid bigint NOT NULL REFERENCES fsobjectversions ON DELETE CASCADE,
	PRIMARY KEY (labelid, objid)
);

CREATE TABLE labelpromotions (
	labelid bigint NOT NULL REFERENCES labels ON DELETE CASCADE,
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	fromobjverid bigint NOT NULL,
	toobjverid bigint NOT NULL,
	userlogin varchar(64) NOT NULL,
	promotiondate timestamp NOT NULL DEFAULT now()
);

-- Merges of versions startversion to endversion of one item into another (SaveMergeMarker).
CREATE TABLE mergemarkers (
	mergemarkerid serial PRIMARY KEY,
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	srcobjid bigint NOT NULL,
	srcitempath text NOT NULL,
	tgtobjid bigint NOT NULL,
	tgtitempath text NOT NULL,
	userid int NOT NULL,
	startversion bigint NOT NULL,
	endversion bigint NOT NULL
);

-- Objects whose changes (watchertype: VaultWatcherType) a user watches.
CREATE TABLE watchers (
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	userid int NOT NULL,
	watchertype int NOT NULL,
	PRIMARY KEY (objid, userid, watchertype)
);

-- Objects a user leaves out of what he gets.
CREATE TABLE cloakedobjects (
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	userid int NOT NULL,
	objid bigint NOT NULL REFERENCES fsobjects ON DELETE CASCADE,
	PRIMARY KEY (repid, userid, objid)
);

-- Whether a repository's files are indexed for finding text (status: RepositoryIndexStatus), as
-- the index service sets it.
CREATE TABLE repositoryindexinfo (
	repid int PRIMARY KEY REFERENCES repositories ON DELETE CASCADE,
	status int NOT NULL,
	laststatusmessage text NOT NULL DEFAULT ''
);

-- Changes a user keeps under a name without checking them in; an item's content is the file
-- uploaded for it, serialized the change as the client keeps it.
CREATE TABLE shelvesets (
	shelvesetid bigserial PRIMARY KEY,
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	userid int NOT NULL,
	name varchar(256) NOT NULL,
	commonancestorpath text NOT NULL DEFAULT '',
	commonancestorobjpath text NOT NULL DEFAULT ''
);
CREATE UNIQUE INDEX shelvesets_name ON shelvesets (repid, userid, lower(name));

CREATE TABLE shelvesetitems (
	shelvesetid bigint NOT NULL REFERENCES shelvesets ON DELETE CASCADE,
	idx int NOT NULL,
	name text NOT NULL,
	repositorypath text NOT NULL,
	details text NOT NULL,
	type int NOT NULL,
	comment text NOT NULL,
	objid bigint NOT NULL,
	objverid bigint NOT NULL,
	objfullpath text NOT NULL,
	completeobjpath boolean NOT NULL,
	modifieddate bigint NOT NULL,
	ideclientrownum int NOT NULL,
	serialized bytea NOT NULL DEFAULT '',
	filelength bigint,
	crc bigint,
	content bytea,
	PRIMARY KEY (shelvesetid, idx)
);

-- Connections of a repository to other systems (typeid: the kind of system).
CREATE TABLE integrations (
	integrationid serial PRIMARY KEY,
	typeid int NOT NULL,
	repid int NOT NULL REFERENCES repositories ON DELETE CASCADE,
	connectstring text NOT NULL,
	active boolean NOT NULL,
	readonly boolean NOT NULL
);

CREATE TABLE externalsources (
	sourceid serial PRIMARY KEY,
	name varchar(256) NOT NULL
);

-- The schema's version, which the setup program reads before it upgrades the databases.
CREATE TABLE tblschemaversions (schemaversion varchar(32) NOT NULL);
INSERT INTO tblschemaversions VALUES ('6.0.0');

-- The setup program's upgrades, one row each.
CREATE TABLE tblupgradehistory (
	upgradestart timestamp NOT NULL,
	upgradeend timestamp NOT NULL,
	schemaversion varchar(32) NOT NULL
);
GO
