-- The cloud forms database (telbelia_global): form definitions and their field definitions,
-- the filled forms (a package is a form whose children are the forms in it) and their field
-- values, the clients common to all providers, and the expired/due field procedures.
-- Drops and recreates its own objects, so it can be run again.

DROP PROCEDURE IF EXISTS ExpiredIncomingDocumentFields;
DROP PROCEDURE IF EXISTS DueIncomingDocumentFields;
DROP PROCEDURE IF EXISTS IncomingDocumentFields;
DROP TABLE IF EXISTS dataformfield;
DROP TABLE IF EXISTS dataform;
DROP TABLE IF EXISTS dataformfielddefinition;
DROP TABLE IF EXISTS dataformdefinition;
DROP TABLE IF EXISTS commonclient;

CREATE TABLE dataformdefinition (
    dataformdefinitionid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    code VARCHAR(64) NULL,
    title VARCHAR(255) NOT NULL,
    groupcode VARCHAR(64) NULL,
    parentdefinitionid INT NULL,
    KEY ix_dataformdefinition_title (title),
    KEY ix_dataformdefinition_code (code)
);

CREATE TABLE dataformfielddefinition (
    dataformfielddefinitionid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    dataformdefinitionid INT NOT NULL,
    code VARCHAR(64) NOT NULL,
    title VARCHAR(255) NULL,
    KEY ix_dataformfielddefinition_form (dataformdefinitionid, code)
);

CREATE TABLE dataform (
    dataformid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    dataformdefinitionid INT NULL,
    parentdataformid INT NULL,
    isactive TINYINT NOT NULL DEFAULT 1,
    usercreate VARCHAR(255) NULL,
    datecreate DATE NULL,
    userupdate VARCHAR(255) NULL,
    dateupdate DATE NULL,
    clientid INT NOT NULL,
    receivedate DATE NULL,
    status INT NOT NULL DEFAULT 1,
    uniqueId VARCHAR(255) NULL,
    KEY ix_dataform_client (clientid),
    KEY ix_dataform_parent (parentdataformid),
    KEY ix_dataform_unique (uniqueId)
);

CREATE TABLE dataformfield (
    dataformfieldid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    dataformid INT NOT NULL,
    dataformfielddefinitionid INT NULL,
    datevalue DATE NULL,
    stringvalue TEXT NULL,
    booleanvalue TINYINT NULL,
    KEY ix_dataformfield_form (dataformid)
);

CREATE TABLE commonclient (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    medicaid VARCHAR(64) NOT NULL,
    providername VARCHAR(255) NULL,
    KEY ix_commonclient_medicaid (medicaid)
);

DELIMITER //

-- Forms of code formCode in the incoming packages of the clients (a comma-joined id list)
-- whose date field dateField plus days lies before today (expired) or not (due).
CREATE PROCEDURE IncomingDocumentFields(IN clientIds TEXT, IN formCode VARCHAR(64), IN dateField VARCHAR(64), IN days INT, IN expired BOOL)
BEGIN
    SELECT f.clientid AS ClientId, f.receivedate AS ReceiveDate, fd.title AS FormTitle, pd.title AS PackageTitle,
        CONCAT(IF(expired, 'Expired ', 'Due '), DATE_FORMAT(DATE_ADD(v.datevalue, INTERVAL days DAY), '%m/%d/%Y')) AS Description
    FROM dataform f
    INNER JOIN dataformdefinition fd ON fd.dataformdefinitionid = f.dataformdefinitionid
    INNER JOIN dataform p ON p.dataformid = f.parentdataformid
    INNER JOIN dataformdefinition pd ON pd.dataformdefinitionid = p.dataformdefinitionid
    INNER JOIN dataformfield v ON v.dataformid = f.dataformid
    INNER JOIN dataformfielddefinition vd ON vd.dataformfielddefinitionid = v.dataformfielddefinitionid
    WHERE pd.groupcode = 'Incoming Package' AND fd.code = formCode AND vd.code = dateField
        AND f.isactive = 1 AND p.isactive = 1 AND FIND_IN_SET(f.clientid, clientIds) > 0
        AND v.datevalue IS NOT NULL AND (DATE_ADD(v.datevalue, INTERVAL days DAY) < CURDATE()) = expired
    ORDER BY f.receivedate, f.dataformid;
END //

CREATE PROCEDURE ExpiredIncomingDocumentFields(IN clientIds TEXT, IN formCode VARCHAR(64), IN dateField VARCHAR(64), IN days INT)
    CALL IncomingDocumentFields(clientIds, formCode, dateField, days, TRUE) //

CREATE PROCEDURE DueIncomingDocumentFields(IN clientIds TEXT, IN formCode VARCHAR(64), IN dateField VARCHAR(64), IN days INT)
    CALL IncomingDocumentFields(clientIds, formCode, dateField, days, FALSE) //

DELIMITER ;
