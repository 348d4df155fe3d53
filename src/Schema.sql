-- 本库读写的表: 映射表 Sys_Object, Sys_Field, Sys_RelationObject, 数据源登记, 仿真界面, 数据权限与 CRM 表
create table Sys_Object (name varchar(100), mainTable varchar(100), type varchar(50), imain int, billItem varchar(100));
create table Sys_Field (object varchar(100), name varchar(100), type varchar(50), linkObject varchar(100), refDispField varchar(100));
create table Sys_RelationObject (object varchar(100), relationObject varchar(100));
create table i_datasource (id varchar(50), name varchar(100), type int, server varchar(100), dbinstance varchar(100),
    username varchar(100), password varchar(100), f1 varchar(200), f2 varchar(200));
create table Sys_VO (Name varchar(100));
create table Sys_Card (name varchar(100), VO varchar(100));
create table Sys_CardControl (SerialNum int, CardName varchar(100), name varchar(100), title varchar(100), fieldname varchar(100),
    ControlType varchar(50), parent varchar(100), colsize int, rowsize int);
create table Sys_userdata (userid varchar(50), data varchar(50));
create table crm_customer (id varchar(50), createdby varchar(50));
create table crm_customeremployeeassign (idcustomer varchar(50), idemployee varchar(50));
create table crm_employee (id varchar(50), iddepartment varchar(50));
create table crm_activitycustomer (idactivity varchar(50), idcustomer varchar(50));
create table i_log (id int);
