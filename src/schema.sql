-- 巡检数据库的表结构. s_autonum 按加入的顺序编号 (由触发器从 rowid 填入).
CREATE TABLE tButton (
  s_autonum INT,
  s_buttonid TEXT PRIMARY KEY,
  s_buttonname TEXT,
  s_buttonnote TEXT,
  s_buttontype INT
);
CREATE TRIGGER tButton_autonum AFTER INSERT ON tButton
BEGIN
  UPDATE tButton SET s_autonum = NEW.rowid WHERE rowid = NEW.rowid;
END;

CREATE TABLE tPatrolNo (
  s_autonum INT,
  s_patrolnum TEXT PRIMARY KEY,
  s_patrolname TEXT,
  s_patrolnote TEXT,
  s_no INT,
  s_data TEXT
);
CREATE TRIGGER tPatrolNo_autonum AFTER INSERT ON tPatrolNo
BEGIN
  UPDATE tPatrolNo SET s_autonum = NEW.rowid WHERE rowid = NEW.rowid;
END;

CREATE TABLE tOperatorRz (
  s_user TEXT,
  s_data TEXT,
  s_mode INT,
  s_datetime DATETIME
);

-- 巡检记录
CREATE TABLE tRecord (
  s_patrolno TEXT,
  s_placename TEXT,
  s_person TEXT,
  s_patroltime DATETIME
);

-- 计划考核结果
CREATE TABLE tPlanResult (
  s_planname TEXT,
  s_plandate DATETIME,
  s_placename TEXT,
  s_person TEXT,
  s_patrolno TEXT,
  s_planstart TEXT,
  s_planend TEXT,
  s_patroltime TEXT,
  s_result TEXT,
  s_checkstart DATETIME,
  s_checkend DATETIME,
  s_times INT
);
