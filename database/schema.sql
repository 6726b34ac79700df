-- ===== MenuRole: users and roles (B_Login) =====
SET client_min_messages = warning;
CREATE TABLE IF NOT EXISTS sys_user (
    username     varchar(50) PRIMARY KEY,
    usernickname varchar(100),
    password     varchar(32),            -- MD5 hex of the password
    notes        varchar(200),
    createtime   timestamp NOT NULL DEFAULT now(),
    isvalid      boolean NOT NULL DEFAULT true,
    cardno       varchar(50),
    faceno       varchar(50)
);
CREATE TABLE IF NOT EXISTS sys_usergroup (
    groupno       varchar(50) PRIMARY KEY,
    groupname     varchar(100),
    groupnametext varchar(100),
    notes         varchar(200),
    isvalid       boolean NOT NULL DEFAULT true
);
INSERT INTO sys_user (username, usernickname, password, notes) VALUES ('admin', '管理员', md5('1234'), '')
    ON CONFLICT (username) DO NOTHING;
-- ===== end MenuRole =====
-- ===== FormSystemForms: word bank, shifts, work orders, weighing records =====
-- 词库：WordType 分类；"DateRange" 的 WordCode 为天数
CREATE TABLE IF NOT EXISTS "WordBank" (
    id                 serial PRIMARY KEY,
    "WordType"         varchar(50) NOT NULL,
    "WordCode"         varchar(50) NOT NULL,
    "WordName"         varchar(100) NOT NULL,
    "LanguageWordCode" varchar(50),
    "SortNo"           integer NOT NULL DEFAULT 0,
    UNIQUE ("WordType", "WordCode")
);
INSERT INTO "WordBank" ("WordType", "WordCode", "WordName", "LanguageWordCode", "SortNo") VALUES
    ('DateRange', '1', '今天', 'DateRange_1', 1),
    ('DateRange', '3', '近三天', 'DateRange_3', 2),
    ('DateRange', '7', '近七天', 'DateRange_7', 3)
    ON CONFLICT ("WordType", "WordCode") DO NOTHING;
-- 班次：起止为自当天零点起的分钟数，超过 1440 为次日
CREATE TABLE IF NOT EXISTS "Shifts" (
    id                 serial PRIMARY KEY,
    "ShiftName"        varchar(50) NOT NULL UNIQUE,
    "StartTimeMinutes" integer NOT NULL,
    "EndTimeMinutes"   integer NOT NULL
);
INSERT INTO "Shifts" ("ShiftName", "StartTimeMinutes", "EndTimeMinutes") VALUES
    ('白班', 480, 1200), ('夜班', 1200, 1920)
    ON CONFLICT ("ShiftName") DO NOTHING;
-- 工单表头：控制器读 WorkOrderNo, ProductNo(配方编号), TargetBatchNum, BatchNum, OrderState, OrderWeight, FinishWeight, LineID
CREATE TABLE IF NOT EXISTS "WorkOrder" (
    "WorkOrderNo"    varchar(50) PRIMARY KEY,
    "LineID"         varchar(20),
    "BU_Code"        varchar(50),
    "ProductNo"      varchar(50),
    "FormulaName"    varchar(100),
    "TargetBatchNum" integer NOT NULL DEFAULT 0,
    "BatchNum"       integer NOT NULL DEFAULT 0,
    "OrderState"     integer NOT NULL DEFAULT 0,
    "OrderWeight"    double precision NOT NULL DEFAULT 0,
    "FinishWeight"   double precision NOT NULL DEFAULT 0,
    "MachineID"      integer,
    "CreateTime"     timestamp NOT NULL DEFAULT now()
);
-- 称量记录：每条为一种物料一次称量，字段同 ControllerModel.WeighingRecordModel；ScaleNo '0' 为胶料秤
CREATE TABLE IF NOT EXISTS "WeighingRecord" (
    id              bigserial PRIMARY KEY,
    "WorkOrderNo"   varchar(50) NOT NULL,
    "Batch"         integer NOT NULL,
    "StepNo"        integer,
    "AreaNo"        integer,
    "BucketNo"      integer,
    "ChannelNo"     integer,
    "MaterialNo"    varchar(50) NOT NULL,
    "ScaleNo"       varchar(10),
    "WeighingValue" double precision NOT NULL,
    "StartTime"     varchar(30),
    "HighSpeedTime" integer,
    "LowSpeedTime"  integer,
    "OperatorID"    varchar(50),
    "WeighTime"     timestamp NOT NULL DEFAULT now()
);
CREATE INDEX IF NOT EXISTS "IX_WeighingRecord_WeighTime" ON "WeighingRecord" ("WeighTime");
-- ===== end FormSystemForms =====
-- ===== ControllerLib: alarm log (ControllerDAL.SysAlarmLog) =====
CREATE TABLE IF NOT EXISTS sys_alarm_log (
    id          bigserial PRIMARY KEY,
    alarmgroup  varchar(100),
    alarmcode   varchar(100),
    machineid   integer,
    workorderno varchar(50),
    batch       integer,
    alarmtime   timestamp NOT NULL DEFAULT now()
);
-- ===== end ControllerLib =====
-- ===== CustomMachine: work-order queue and formula rows, batch completions, bucket stock, app config (ControllerDAL) =====
-- 工单 OrderState：0/1 待生产，2 生产中，3 完成；BatchNum 为已完成批数；队列按 SortNo、CreateTime；JumpState 1 = 申请插单
ALTER TABLE "WorkOrder" ADD COLUMN IF NOT EXISTS "SortNo" integer NOT NULL DEFAULT 0;
ALTER TABLE "WorkOrder" ADD COLUMN IF NOT EXISTS "JumpState" integer NOT NULL DEFAULT 0;
ALTER TABLE "WeighingRecord" ADD COLUMN IF NOT EXISTS "IsManual" boolean NOT NULL DEFAULT false;
-- 配方明细（按工单 ProductNo 关联）：一行一种物料在某秤（ScaleTypeEnum 值）某段；Speed、Drop、StopValue、OverproofDown、Inch 为低于 SetValue 的差值，OverproofUp 为高出值
CREATE TABLE IF NOT EXISTS "FormulaDetail" (
    id              serial PRIMARY KEY,
    "FormulaNo"     varchar(50) NOT NULL,
    "ScaleNo"       integer NOT NULL,
    "Section"       integer NOT NULL DEFAULT 1,
    "Interval"      integer NOT NULL DEFAULT 0,
    "Sequence"      integer NOT NULL DEFAULT 0,
    "MaterialNo"    varchar(50) NOT NULL,
    "MaterialName"  varchar(100),
    "MaterialType"  varchar(50),
    "AreaNo"        integer NOT NULL DEFAULT 0,
    "BarrelNo"      integer NOT NULL DEFAULT 0,
    "ConduitNo"     varchar(50),
    "ChannelNo"     integer NOT NULL DEFAULT 0,
    "SetValue"      numeric(12,3) NOT NULL DEFAULT 0,
    "Speed"         numeric(12,3) NOT NULL DEFAULT 0,
    "Drop"          numeric(12,3) NOT NULL DEFAULT 0,
    "StopValue"     numeric(12,3) NOT NULL DEFAULT 0,
    "OverproofUp"   numeric(12,3) NOT NULL DEFAULT 0,
    "OverproofDown" numeric(12,3) NOT NULL DEFAULT 0,
    "Inch"          numeric(12,3) NOT NULL DEFAULT 0,
    "BucketNo"      varchar(50),
    "BucketGroupNo" varchar(50)
);
CREATE INDEX IF NOT EXISTS "IX_FormulaDetail_FormulaNo" ON "FormulaDetail" ("FormulaNo");
-- 工单完成表：每完成一批一行
CREATE TABLE IF NOT EXISTS "WorkOrderCompletion" (
    id             bigserial PRIMARY KEY,
    "WorkOrderNo"  varchar(50) NOT NULL,
    "Batch"        integer NOT NULL,
    "CompleteTime" timestamp NOT NULL DEFAULT now()
);
-- 料桶库存：PartName 物料名，Qty2 库存量
CREATE TABLE IF NOT EXISTS "BucketStock" (
    id           serial PRIMARY KEY,
    "AreaNo"     varchar(20),
    "BucketNo"   varchar(50),
    "MaterialNo" varchar(50),
    "PartName"   varchar(100),
    "Qty2"       double precision NOT NULL DEFAULT 0
);
-- 系统参数（MachineAttribute.AppConfigList）
CREATE TABLE IF NOT EXISTS "AppConfig" (
    id                 serial PRIMARY KEY,
    "GroupCode"        varchar(50) NOT NULL,
    "ConfigItem"       varchar(50) NOT NULL,
    "ConfigTitle"      varchar(100),
    "ConfigValue"      varchar(200),
    "SerialNumber"     varchar(20),
    "LanguageWordCode" varchar(50),
    UNIQUE ("GroupCode", "ConfigItem")
);
-- ===== end CustomMachine =====
