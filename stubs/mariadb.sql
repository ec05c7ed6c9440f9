-- Stand-in data for SQL Server: a login for databases named spindle*, and a sample database.
CREATE USER IF NOT EXISTS 'spindle'@'localhost' IDENTIFIED BY 'spindle';
GRANT ALL ON `spindle%`.* TO 'spindle'@'localhost';
DROP DATABASE IF EXISTS spindle;
CREATE DATABASE spindle;
USE spindle;
CREATE TABLE customer (
  id int NOT NULL,
  name varchar(50) NOT NULL,
  email varchar(100) NULL,
  balance decimal(10,2) NULL
);
CREATE TABLE orders (
  id int NOT NULL,
  customer_id int NOT NULL,
  code char(8) NULL,
  placed datetime NOT NULL,
  note text NULL
);
