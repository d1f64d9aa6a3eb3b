CREATE DATABASE sgdragnet
GO
USE sgdragnet
GO
-- sgdragnet: the work item tracker (PostgreSQL). Its users and sessions are sgmaster's.

CREATE TABLE projects (
	projectid serial PRIMARY KEY,
	name varchar(256) NOT NULL,
	description text NOT NULL DEFAULT '',
	active boolean NOT NULL DEFAULT true,
	allowpublicitems boolean NOT NULL DEFAULT false
);
CREATE UNIQUE INDEX projects_name ON projects (lower(name));

-- A project's public groups (sgmaster's groups): their members have public access only.
CREATE TABLE publicgroups (
	projectid int NOT NULL REFERENCES projects ON DELETE CASCADE,
	groupid int NOT NULL,
	PRIMARY KEY (projectid, groupid)
);

CREATE TABLE milestones (
	milestoneid serial PRIMARY KEY,
	projectid int NOT NULL REFERENCES projects ON DELETE CASCADE,
	name varchar(256) NOT NULL,
	description text NOT NULL DEFAULT '',
	goaldate timestamp NOT NULL,
	active boolean NOT NULL DEFAULT true
);

CREATE TABLE categories (
	categoryid serial PRIMARY KEY,
	projectid int NOT NULL REFERENCES projects ON DELETE CASCADE,
	label varchar(256) NOT NULL,
	description text NOT NULL DEFAULT '',
	defaultassigneeuid int NOT NULL DEFAULT 0,
	defaultresolveruid int NOT NULL DEFAULT 0
);

-- The lists an item's fields choose from; the ids match MantisLib's enums. statusmeaning is
-- ItemStatusType: 2 open, 3 completed (resolved, to be verified), 4 resolution (closed).
-- minutes: the length of a time unit.
CREATE TABLE itemtypes (id int PRIMARY KEY, label varchar(64) NOT NULL);
INSERT INTO itemtypes VALUES (1, 'Unknown'), (2, 'Bug'), (3, 'Feature'), (4, 'Task'), (5, 'Discussion');
CREATE TABLE priorities (id int PRIMARY KEY, label varchar(64) NOT NULL);
INSERT INTO priorities VALUES (1, 'Unknown'), (2, 'Low'), (3, 'Medium'), (4, 'High'), (5, 'Urgent');
CREATE TABLE platforms (id int PRIMARY KEY, label varchar(64) NOT NULL);
INSERT INTO platforms VALUES (1, 'Unknown'), (2, 'Windows'), (3, 'Unix'), (4, 'Mac');
CREATE TABLE statuses (id int PRIMARY KEY, label varchar(64) NOT NULL, statusmeaning int NOT NULL);
INSERT INTO statuses VALUES (1, 'Unconfirmed', 2), (2, 'Open', 2), (3, 'Resolved', 3), (4, 'Verified Resolved', 4),
	(5, 'Invalid', 4), (6, 'Disregard', 4), (7, 'Duplicate', 4);
CREATE TABLE timeunits (id int PRIMARY KEY, label varchar(64) NOT NULL, minutes int NOT NULL);
INSERT INTO timeunits VALUES (1, 'Minutes', 1), (2, 'Hours', 60), (3, 'Days', 480), (4, 'Weeks', 2400);
CREATE TABLE timelogtypes (id int PRIMARY KEY, label varchar(64) NOT NULL);
INSERT INTO timelogtypes VALUES (1, 'Work'), (2, 'Testing'), (3, 'Meeting');

CREATE TABLE customlabels (
	id serial PRIMARY KEY,
	label varchar(256) NOT NULL,
	requiredfield boolean NOT NULL DEFAULT false,
	usewithexternalsubmission boolean NOT NULL DEFAULT false
);

-- An item's text and each comment are messages, whose attachments hang on their msgid.
CREATE SEQUENCE msgids;

-- Users are sgmaster's userids; 0 is nobody.
CREATE TABLE items (
	itemid serial PRIMARY KEY,
	msgid int NOT NULL DEFAULT nextval('msgids'),
	projectid int NOT NULL REFERENCES projects ON DELETE CASCADE,
	typeid int NOT NULL,
	statusid int NOT NULL,
	priorityid int NOT NULL,
	platformid int NOT NULL,
	categoryid int NOT NULL DEFAULT 0,
	milestoneid int NOT NULL DEFAULT 0,
	assigneeuid int NOT NULL DEFAULT 0,
	resolveruid int NOT NULL DEFAULT 0,
	reporteruid int NOT NULL DEFAULT 0,
	subject varchar(1024) NOT NULL,
	details text NOT NULL DEFAULT '',
	html boolean NOT NULL DEFAULT false,
	version varchar(256) NOT NULL DEFAULT '',
	custom1 varchar(256) NOT NULL DEFAULT '',
	custom2 varchar(256) NOT NULL DEFAULT '',
	duedate timestamp NULL,
	timeestimatevalue int NOT NULL DEFAULT 0,
	timeestimateunitid int NOT NULL DEFAULT 0,
	accesstype int NOT NULL DEFAULT 2,
	tags text NOT NULL DEFAULT '',
	created timestamp NOT NULL DEFAULT now(),
	lastmodified timestamp NOT NULL DEFAULT now(),
	lastmodifieduid int NOT NULL DEFAULT 0,
	lastcommented timestamp NULL,
	lastcommenteduid int NOT NULL DEFAULT 0
);

CREATE TABLE comments (
	msgid int PRIMARY KEY DEFAULT nextval('msgids'),
	itemid int NOT NULL REFERENCES items ON DELETE CASCADE,
	userid int NOT NULL,
	posted timestamp NOT NULL DEFAULT now(),
	subject varchar(1024) NOT NULL DEFAULT '',
	html boolean NOT NULL DEFAULT false,
	content text NOT NULL DEFAULT ''
);

-- msgid: the item's message or a comment's.
CREATE TABLE attachments (
	attid serial PRIMARY KEY,
	itemid int NOT NULL REFERENCES items ON DELETE CASCADE,
	msgid int NOT NULL,
	filename varchar(1024) NOT NULL,
	description text NOT NULL DEFAULT '',
	contenttype varchar(256) NOT NULL DEFAULT '',
	filelength bigint NOT NULL,
	filecrc bigint NOT NULL DEFAULT 0,
	content bytea NOT NULL
);

CREATE TABLE timelogentries (
	entryid serial PRIMARY KEY,
	itemid int NOT NULL REFERENCES items ON DELETE CASCADE,
	userid int NOT NULL,
	logdate timestamp NOT NULL,
	durationvalue int NOT NULL,
	durationunitid int NOT NULL,
	typeid int NOT NULL,
	comment text NOT NULL DEFAULT ''
);

-- What changed in an item: the field's name and its old and new values.
CREATE TABLE audittrail (
	auditid serial PRIMARY KEY,
	itemid int NOT NULL REFERENCES items ON DELETE CASCADE,
	userid int NOT NULL,
	whenchanged timestamp NOT NULL DEFAULT now(),
	fieldname varchar(64) NOT NULL,
	oldvalue text NOT NULL DEFAULT '',
	newvalue text NOT NULL DEFAULT ''
);

-- A user's saved query: its filter kept as XML.
CREATE TABLE savedqueries (
	queryid serial PRIMARY KEY,
	userid int NOT NULL,
	projectid int NOT NULL DEFAULT 0,
	name varchar(256) NOT NULL,
	filter text NOT NULL
);

-- A user's preferences (name: value), e.g. start_page, recent_rows, query_cols.
CREATE TABLE userprefs (
	userid int NOT NULL,
	name varchar(64) NOT NULL,
	value text NOT NULL,
	PRIMARY KEY (userid, name)
);
GO
