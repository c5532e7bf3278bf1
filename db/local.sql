-- Local RegDoc database. Re-runnable: every table is dropped and created again.

DROP TABLE IF EXISTS rnvisit_docs;
DROP TABLE IF EXISTS rn_visits;
DROP TABLE IF EXISTS secureddocs;
DROP TABLE IF EXISTS regdocs;
DROP TABLE IF EXISTS regdoc_types;
DROP TABLE IF EXISTS users;
DROP TABLE IF EXISTS activities;
DROP TABLE IF EXISTS clients;

-- Document types: a type whose parent is not a type is a package, the others are its forms.
CREATE TABLE regdoc_types (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  code VARCHAR(64) NOT NULL DEFAULT '',
  required TINYINT(1) NOT NULL DEFAULT 0,
  title VARCHAR(255) NOT NULL DEFAULT '',
  parent INT UNSIGNED NULL,
  fields TEXT NULL,
  subgroup INT UNSIGNED NULL DEFAULT 0
);

-- Documents received for a client; package is NULL for a top-level package.
-- data and links hold packed name/value lists.
CREATE TABLE regdocs (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  type INT UNSIGNED NOT NULL,
  received DATETIME NOT NULL,
  client INT UNSIGNED NOT NULL,
  userrecord INT UNSIGNED NOT NULL DEFAULT 0,
  daterecord DATETIME NOT NULL,
  package INT UNSIGNED NULL,
  entry_status INT NOT NULL DEFAULT 0,
  data MEDIUMBLOB NULL,
  links MEDIUMBLOB NULL,
  effective DATETIME NULL,
  expired DATETIME NULL,
  KEY regdocs_client (client),
  KEY regdocs_package (package)
);

-- Forms kept as packed data; daterecord and date are set by the database on insert.
CREATE TABLE secureddocs (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  code VARCHAR(64) NOT NULL,
  clientuid VARCHAR(64) NOT NULL,
  version INT NOT NULL DEFAULT 0,
  data MEDIUMBLOB NULL,
  daterecord DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  date DATE NOT NULL DEFAULT (CURRENT_DATE),
  KEY secureddocs_client (clientuid, code)
);

CREATE TABLE rn_visits (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  date DATETIME NOT NULL
);

-- Which secured documents belong to which RN visit.
CREATE TABLE rnvisit_docs (
  sdoc INT UNSIGNED NOT NULL,
  rn INT UNSIGNED NOT NULL,
  PRIMARY KEY (sdoc, rn),
  KEY rnvisit_docs_rn (rn)
);

CREATE TABLE users (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL
);

-- Clients and their service activities; an activity with no end is still open.
CREATE TABLE clients (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  fullname VARCHAR(255) NOT NULL,
  medicaid VARCHAR(64) NULL,
  remoteid INT NULL
);

CREATE TABLE activities (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  client INT NOT NULL,
  start DATETIME NOT NULL,
  end DATETIME NULL,
  KEY activities_client (client)
);
