-- TORNEBEX database for MariaDB: the tables and view that the code reads.
CREATE TABLE user_Main (Id int NOT NULL AUTO_INCREMENT PRIMARY KEY, OrderId int, UserId varchar(50), UserName varchar(50),
  RoleId int, pwd varchar(64), ThemeId int, openid varchar(64));
CREATE TABLE user_Role (Id int NOT NULL AUTO_INCREMENT PRIMARY KEY, OrderId int, RoleName varchar(50), RoleFunc varchar(4000));
CREATE TABLE sys_Function (FunId varchar(30) NOT NULL PRIMARY KEY, pId varchar(30), FunName varchar(50), FunType varchar(20),
  URL varchar(200), Icon varchar(50), OrderSame int, Enable tinyint(1) DEFAULT 1, ClientType int DEFAULT 11, FunTable varchar(50),
  GridType int, GridTitleCols varchar(200) DEFAULT '', FunItem varchar(50), handler varchar(50), RightNum int DEFAULT 0);
CREATE TABLE sys_Collect (CollectId varchar(50) NOT NULL PRIMARY KEY, Description varchar(100), MainTable tinyint(1) DEFAULT 1,
  groupType varchar(50), OrderSame int, CollectType varchar(20) DEFAULT 'table', parentTable varchar(50), parentField varchar(50));
CREATE TABLE sys_Item (CollectId varchar(50) NOT NULL, FieldName varchar(50) NOT NULL, Description varchar(100), FieldType varchar(20),
  FieldLen int, FieldDec int, CodeId varchar(50), CodeMulti tinyint(1) DEFAULT 0, Required tinyint(1) DEFAULT 0, Validator varchar(200),
  Modify tinyint(1) DEFAULT 1, DataGridVisible tinyint(1) DEFAULT 1, DataGridEdit tinyint(1) DEFAULT 0, OrderSame int,
  Enabled tinyint(1) DEFAULT 1, PRIMARY KEY (CollectId, FieldName));
CREATE TABLE user_Item (parentId int NOT NULL, CollectId varchar(50) NOT NULL, FieldName varchar(50) NOT NULL, OrderSame int,
  DataGridVisible tinyint(1), PRIMARY KEY (parentId, CollectId, FieldName));
CREATE TABLE sys_CodeItem (CodeId varchar(50) NOT NULL, Code varchar(50) NOT NULL, pCode varchar(50), Description varchar(100),
  SearchCode varchar(50), OrderSame int, Visible tinyint(1) DEFAULT 1, PRIMARY KEY (CodeId, Code));
CREATE TABLE sys_Themes (Id int NOT NULL AUTO_INCREMENT PRIMARY KEY, Theme varchar(50), href varchar(200), OrderSame int);
CREATE TABLE sys_Options (OptionName varchar(50) NOT NULL PRIMARY KEY, OptionValue varchar(500));
CREATE TABLE sys_Log (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, uid int, funid varchar(30), `explain` varchar(500),
  ctime datetime DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE LogQuery (id int NOT NULL AUTO_INCREMENT PRIMARY KEY, uid int, Fileid int, IPAddress varchar(50), QueryOperate varchar(100),
  QueryDescribe varchar(500), ctime datetime DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE T_Expert_Main (Id int NOT NULL AUTO_INCREMENT PRIMARY KEY, OrderId int, F_Name varchar(50), F_PhotoFile varchar(200));
CREATE TABLE T_BD_BuildBaseInfo (Id int NOT NULL AUTO_INCREMENT PRIMARY KEY, OrderId int, F_BuildName varchar(100), F_BuildType varchar(20),
  F_Floors int, F_Area decimal(12,2));
CREATE TABLE T_Org (Id int NOT NULL AUTO_INCREMENT PRIMARY KEY, OrderId int, F_OrgName varchar(100), F_OrgCode varchar(20));

-- Each user's grid fields: every sys_Item field, with the user's own order and visibility where user_Item holds them.
CREATE VIEW View_User_Item AS
SELECT u.Id u_id, i.CollectId, i.FieldName, i.Description, i.FieldType, i.FieldLen, i.FieldDec, i.CodeId, i.CodeMulti, i.Required,
  i.Validator, i.Modify, COALESCE(ui.DataGridVisible, i.DataGridVisible) DataGridVisible, i.DataGridEdit,
  COALESCE(ui.OrderSame, i.OrderSame) OrderSame, i.Enabled
FROM user_Main u CROSS JOIN sys_Item i
LEFT JOIN user_Item ui ON ui.parentId = u.Id AND ui.CollectId = i.CollectId AND ui.FieldName = i.FieldName;

-- The column names that sysTable.ValidateOrder looks up as SQL Server's sys.columns.
CREATE DATABASE IF NOT EXISTS sys;
CREATE OR REPLACE VIEW sys.columns AS SELECT COLUMN_NAME AS name FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE();
