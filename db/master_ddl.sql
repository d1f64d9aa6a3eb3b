CREATE DATABASE sgmaster
GO
USE sgmaster
GO
-- sgmaster: the users of the server and their sessions (PostgreSQL).

CREATE TABLE users (
	userid serial PRIMARY KEY,
	login varchar(64) NOT NULL,
	name varchar(256) NOT NULL DEFAULT '',
	email varchar(256) NOT NULL DEFAULT '',
	includediffs boolean NOT NULL DEFAULT false,
	password varchar(128) NOT NULL DEFAULT '',
	active boolean NOT NULL DEFAULT true
);
CREATE UNIQUE INDEX users_login ON users (lower(login));

-- The admin is user 1; the start sets its password.
INSERT INTO users (login, name) VALUES ('admin', 'Administrator');

-- Each user's options, by category and name.
CREATE TABLE useroptions (
	userid int NOT NULL REFERENCES users,
	categoryid int NOT NULL,
	name varchar(256) NOT NULL,
	value text NOT NULL DEFAULT '',
	PRIMARY KEY (userid, categoryid, name)
);

-- The paths of a repository (of sgvault) whose changes a user is to be told of.
CREATE TABLE notificationcriteria (
	userid int NOT NULL REFERENCES users,
	repid int NOT NULL,
	path varchar(4096) NOT NULL
);

-- History queries that users keep, each as the XML of its request.
CREATE TABLE historyfavorites (
	favid serial PRIMARY KEY,
	userid int NOT NULL REFERENCES users,
	name varchar(256) NOT NULL,
	query text NULL
);

CREATE TABLE sessions (
	sessionid uuid PRIMARY KEY,
	userid int NOT NULL REFERENCES users,
	hostname varchar(256) NOT NULL DEFAULT '',
	logintime timestamp NOT NULL DEFAULT now(),
	logouttime timestamp NULL
);

-- Groups of users. A group belongs to a repository ('R') or project ('P'), or is global
-- (ownerid 0); shares give other repositories and projects a permission on it.
CREATE TABLE groups (
	groupid serial PRIMARY KEY,
	name varchar(256) NOT NULL,
	description text NOT NULL DEFAULT '',
	ownertype char(1) NOT NULL DEFAULT 'R',
	ownerid int NOT NULL DEFAULT 0
);
CREATE UNIQUE INDEX groups_name ON groups (lower(name));

CREATE TABLE groupmembers (
	groupid int NOT NULL REFERENCES groups ON DELETE CASCADE,
	userid int NOT NULL REFERENCES users,
	PRIMARY KEY (groupid, userid)
);

CREATE TABLE groupshares (
	groupid int NOT NULL REFERENCES groups ON DELETE CASCADE,
	sharetype char(1) NOT NULL,
	shareid int NOT NULL,
	permission int NOT NULL,
	PRIMARY KEY (groupid, sharetype, shareid)
);

-- Who may reach a repository (of sgvault), and the rights of users and groups on its folders;
-- id is a userid or, with isgroup, a groupid.
CREATE TABLE repositoryaccess (
	repid int NOT NULL,
	id int NOT NULL,
	isgroup boolean NOT NULL,
	accesslevel int NOT NULL,
	PRIMARY KEY (repid, id, isgroup)
);

CREATE TABLE folderrights (
	repid int NOT NULL,
	path varchar(4096) NOT NULL,
	id int NOT NULL,
	isgroup boolean NOT NULL,
	rights int NOT NULL
);
CREATE UNIQUE INDEX folderrights_key ON folderrights (repid, lower(path), id, isgroup);

-- Server settings, each kept as the XML of its object.
CREATE TABLE serveroptions (
	name varchar(64) PRIMARY KEY,
	value text NOT NULL
);

CREATE TABLE serialnumbers (
	serialnumber varchar(256) PRIMARY KEY
);

-- Plug-in servers told of events (triggerevents: the event codes, comma separated).
CREATE TABLE pluginnotifications (
	callbackurl varchar(1024) NOT NULL,
	name varchar(256) NOT NULL,
	triggerevents text NOT NULL DEFAULT '',
	PRIMARY KEY (callbackurl, name)
);
GO
