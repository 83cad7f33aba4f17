-- Stand-in for the registry's tables adi.adevices and adi.ahistory, which the program writes (DBMySqlNamespace/DBMYSQL_Data.cs) but does not create.
-- Columns are those the code reads and writes; every column but id may be left out (INSERT ... SET `serial`='0').
CREATE DATABASE IF NOT EXISTS `adi`;

-- One row per device (the newest row for a serial is its record).
CREATE TABLE IF NOT EXISTS `adi`.`adevices` (
  `id`            INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `devtype`       INT NOT NULL DEFAULT 0,       -- DeviceVersion._DeviceType
  `serial`        INT NOT NULL DEFAULT 0,       -- DeviceVersion._SerialNumVar
  `serial_plata`  VARCHAR(32) NULL,             -- board serial, read only
  `archive`       TINYINT NOT NULL DEFAULT 0,   -- 1/0: has an archive
  `iout`          TINYINT NOT NULL DEFAULT 0,   -- 1/0: has a current output
  `hw`            INT NOT NULL DEFAULT 0,       -- hardware version
  `sw`            INT NOT NULL DEFAULT 0,       -- software version
  `swi`           INT NOT NULL DEFAULT 0,       -- software ident (_Software)
  `crc_sw_mean`   INT NOT NULL DEFAULT 0,
  `crc_sw_nomean` INT NOT NULL DEFAULT 0,
  `crc_tunes`     INT NOT NULL DEFAULT 0,
  `crc_kalibr`    INT NOT NULL DEFAULT 0,
  `interface`     INT NULL,
  `makedate`      DATETIME NULL,
  `verified`      TINYINT NULL,                 -- -1 empty, 0 not verified, 1 verified, 2 suspended
  `packed`        DATETIME NULL,                -- NOW() when packed, NULL when not
  `shipped`       DATETIME NULL,                -- NOW() when shipped, NULL when not
  `created`       DATETIME NULL,
  `updated`       DATETIME NULL,
  `location`      INT NULL,
  `comment`       VARCHAR(255) NULL,
  `eml`           VARCHAR(255) NULL,            -- read but not used
  `verify`        DATETIME NULL,                -- verification date
  KEY `serial` (`serial`)
) DEFAULT CHARSET=utf8mb4;

-- Earlier states of adevices rows: the same columns (copied by name, all but id), its own id.
CREATE TABLE IF NOT EXISTS `adi`.`ahistory` LIKE `adi`.`adevices`;
