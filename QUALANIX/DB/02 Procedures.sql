-- QUALANIX database: stored procedures (plain form, made up for this project).

-- Tidies the code lists loaded into ahrqqi_codes_temp and copies them into the code tables the
-- program reads: icd10cm_codes (one row per code and set), and a description in
-- lookup_setname_description for each set that has none yet.
CREATE PROCEDURE Clean_ahrqqi_code AS
DELETE FROM ahrqqi_codes_temp WHERE FMTName IS NULL OR LTRIM(RTRIM(FMTName)) = '' OR FmtValStart IS NULL OR LTRIM(RTRIM(FmtValStart)) = '';
UPDATE ahrqqi_codes_temp SET FMTName = UPPER(LTRIM(RTRIM(FMTName))), FmtValStart = UPPER(LTRIM(RTRIM(FmtValStart))), FmtValEnd = UPPER(LTRIM(RTRIM(FmtValEnd))), FmtResult = LTRIM(RTRIM(FmtResult)), FmtValueDesc = LTRIM(RTRIM(FmtValueDesc));
DELETE FROM icd10cm_codes;
INSERT INTO icd10cm_codes (code, set_name, module, description) SELECT FmtValStart, FMTName, MIN(Module), MIN(FmtValueDesc) FROM ahrqqi_codes_temp GROUP BY FmtValStart, FMTName;
INSERT INTO lookup_setname_description (set_name, description) SELECT FMTName, MAX(FmtResult) FROM ahrqqi_codes_temp WHERE FMTName NOT IN (SELECT set_name FROM lookup_setname_description) GROUP BY FMTName;
GO

-- One row per data-load problem that dataset_column_errors holds for a mapped input column.
-- modules/impacts: the indicators whose flag rules (indicator_sql) read the column's table and column
-- (impacts in the two-digit form IQI01 that the program matches); risk_adjustment: Y when one of them
-- is risk adjusted.
CREATE PROCEDURE Advanced_Data_Load_Validation AS
SELECT e.target_column,
       e.message AS error_msg,
       CASE WHEN e.severity > 0 THEN 'Y' ELSE 'N' END AS indicator_logic,
       CASE WHEN EXISTS (SELECT * FROM indicators i WHERE i.risk_adjust_discharge = 'Y' AND EXISTS (SELECT * FROM indicator_sql s WHERE s.module = i.module AND s.indicator_number = i.indicator_number AND s.sql LIKE CONCAT('%', ds.database_table, '%') AND s.sql LIKE CONCAT('%', ds.database_column, '%'))) THEN 'Y' ELSE 'N' END AS risk_adjustment,
       e.message AS message,
       e.num_rows AS affected_rows,
       (SELECT STRING_AGG(m.module, ', ') FROM (SELECT DISTINCT i.module FROM indicators i WHERE EXISTS (SELECT * FROM indicator_sql s WHERE s.module = i.module AND s.indicator_number = i.indicator_number AND s.sql LIKE CONCAT('%', ds.database_table, '%') AND s.sql LIKE CONCAT('%', ds.database_column, '%'))) m) AS modules,
       (SELECT STRING_AGG(CASE WHEN i.indicator_number < 10 THEN CONCAT(i.module, '0', i.indicator_number) ELSE CONCAT(i.module, i.indicator_number) END, ', ') FROM indicators i WHERE EXISTS (SELECT * FROM indicator_sql s WHERE s.module = i.module AND s.indicator_number = i.indicator_number AND s.sql LIKE CONCAT('%', ds.database_table, '%') AND s.sql LIKE CONCAT('%', ds.database_column, '%'))) AS impacts
  FROM dataset_column_errors e
  JOIN dataset_columns ds ON ds.target_column = e.target_column
 WHERE e.num_rows > 0 AND e.pass = 2   -- the data load's pass (global.DataLoadPass)
 ORDER BY ds.sort_order, e.pass;
GO
