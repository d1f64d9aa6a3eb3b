-- sgmaster: the users of the server and their sessions (PostgreSQL).

CREATE TABLE users (
	userid serial PRIMARY KEY,
	login varchar(64) NOT NULL,
	name varchar(256) NOT NULL DEFAULT '',
	email varchar(256) NOT NULL DEFAULT '',
	password varchar(128) NOT NULL DEFAULT '',
	active boolean NOT NULL DEFAULT true
);
CREATE UNIQUE INDEX users_login ON users (lower(login));

-- The admin is user 1; the start sets its password.
INSERT INTO users (login, name) VALUES ('admin', 'Administrator');

CREATE TABLE sessions (
	sessionid uuid PRIMARY KEY,
	userid int NOT NULL REFERENCES users,
	hostname varchar(256) NOT NULL DEFAULT '',
	logintime timestamp NOT NULL DEFAULT now(),
	logouttime timestamp NULL
);
