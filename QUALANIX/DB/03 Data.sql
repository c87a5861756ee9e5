-- QUALANIX database: seed rows (few, plain, made up for this project).

INSERT INTO qi_options (name, int_val, bool_val, string_val, bigint_val) VALUES
  ('DB Version', NULL, NULL, '2018.0.1', NULL),
  ('First Run', NULL, 'N', NULL, NULL),
  ('IQI Module Selected', NULL, 'Y', NULL, NULL),
  ('PSI Module Selected', NULL, 'Y', NULL, NULL),
  ('PDI Module Selected', NULL, 'Y', NULL, NULL),
  ('PQI Module Selected', NULL, 'Y', NULL, NULL),
  ('IQI Module Generated', NULL, 'N', NULL, NULL),
  ('PSI Module Generated', NULL, 'N', NULL, NULL),
  ('PDI Module Generated', NULL, 'N', NULL, NULL),
  ('PQI Module Generated', NULL, 'N', NULL, NULL),
  ('Number of Columns in Stage Table', 200, NULL, NULL, NULL),
  ('Maximum rows in readability check', 1000, NULL, NULL, NULL),
  ('Maximum number of Hospitals for selection', 100, NULL, NULL, NULL),
  ('Text Separator', NULL, NULL, ',', NULL),
  ('Flag Query Timeout', 43200, NULL, NULL, NULL),
  ('Long Query Timeout', 600, NULL, NULL, NULL),
  ('Short Query Timeout', 60, NULL, NULL, NULL),
  ('Max Log File Size', 200000, NULL, NULL, NULL),
  ('Show Queries To User', NULL, 'N', NULL, NULL),
  ('Show Observed Rates', NULL, 'Y', NULL, NULL),
  ('Calculated Expected Rates', NULL, 'N', NULL, NULL),
  ('Calculate Risk Adjusted Rates', NULL, 'N', NULL, NULL),
  ('Calculated Smoothed Rates', NULL, 'N', NULL, NULL),
  ('Calculate OE Ratio', NULL, 'N', NULL, NULL),
  ('Calculate Population Rate', NULL, 'N', NULL, NULL),
  ('Calculate Confidence Interval', NULL, 'N', NULL, NULL),
  ('Confidence Interval Percent', 95, NULL, NULL, NULL),
  ('Apply Cell Suppression', NULL, 'N', NULL, NULL),
  ('Cell Suppression Size', 11, NULL, NULL, NULL),
  ('Calculate Totals', NULL, 'Y', NULL, NULL),
  ('Rates Per', 1000, NULL, NULL, NULL),
  ('Digits of Precision', 4, NULL, NULL, NULL),
  ('Use POA rate calculation', NULL, 'Y', NULL, NULL),
  ('Use POVCAT in Area risk adjustment', NULL, 'N', NULL, NULL),
  ('Use Total Population', NULL, 'N', NULL, NULL),
  ('Show Geography Names', NULL, 'Y', NULL, NULL),
  ('Show Indicators As Columns', NULL, 'N', NULL, NULL),
  ('Show Indicators Names', NULL, 'Y', NULL, NULL),
  ('Include Header In Exported Files', NULL, 'Y', NULL, NULL),
  ('Skip Splash Window', NULL, 'Y', NULL, NULL),
  ('Skip Wizard Welcome Page', NULL, 'N', NULL, NULL),
  ('Skip Report Welcome', NULL, 'N', NULL, NULL),
  ('Max Individual Errors To Log', 100, NULL, NULL, NULL),
  ('Max Total Errors To Log', 1000, NULL, NULL, NULL),
  ('Rows Loaded Between Log Messages', 10000, NULL, NULL, NULL),
  ('Export Discharge Data', NULL, 'Y', NULL, NULL),
  ('ExportProcsAndDiags', NULL, 'Y', NULL, NULL),
  ('Export Indicator Flags', NULL, 'Y', NULL, NULL),
  ('Export Comorbidities', NULL, 'N', NULL, NULL),
  ('Export Expected Rates', NULL, 'N', NULL, NULL),
  ('Export Patient Id', NULL, 'N', NULL, NULL),
  ('Export Temp Flags', NULL, 'N', NULL, NULL),
  ('Export POA Flags', NULL, 'N', NULL, NULL),
  ('Show Prediction Module Seeds', NULL, 'N', NULL, NULL),
  ('Prediction Module Seed 1', NULL, NULL, NULL, 12345),
  ('Prediction Module Seed 2', NULL, NULL, NULL, 67890),
  ('Make web root directory files', NULL, 'Y', NULL, NULL),
  ('Make web page elements files', NULL, 'Y', NULL, NULL),
  ('Make web indicator definitions files', NULL, 'Y', NULL, NULL),
  ('Make web image files', NULL, 'Y', NULL, NULL),
  ('Make web hospital data files', NULL, 'Y', NULL, NULL);
GO

INSERT INTO modules (module, name) VALUES
  ('IQI', 'Inpatient Quality Indicators'),
  ('PSI', 'Patient Safety Indicators'),
  ('PDI', 'Pediatric Quality Indicators'),
  ('PQI', 'Prevention Quality Indicators');
GO

INSERT INTO indicators (id, module, indicator_number, name, description, target, denominator_target, colname, summary_table, summarize_num, summarize_den, risk_adjust_discharge, risk_adjust_pop, risk_adj_method, has_rates, is_composite, is_selected, is_visible, age_min, age_max, female_only, parent_indicator, total_numerator, total_denominator, ind_type, desire, scale_to_per, web_benchmark, web_volume_min, web_volume_max) VALUES
  (1, 'IQI', 1, 'Made-up IQI one (adult cases with set IQI1DX)', 'Made-up test indicator: Made-up IQI one (adult cases with set IQI1DX)', 'Provider', 'Provider', 'IQI1', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'Y', 'N', 'Y', 'Y', 18, 124, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, 0.5, 10, 1000),
  (2, 'IQI', 2, 'Made-up IQI two (adult cases with set IQI2DX)', 'Made-up test indicator: Made-up IQI two (adult cases with set IQI2DX)', 'Provider', 'Provider', 'IQI2', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'Y', 'N', 'Y', 'Y', 18, 124, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, 0.5, 10, 1000),
  (3, 'PSI', 1, 'Made-up PSI one (adult cases with set PSI1DX)', 'Made-up test indicator: Made-up PSI one (adult cases with set PSI1DX)', 'Provider', 'Provider', 'PSI1', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'Y', 'N', 'Y', 'Y', 18, 124, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, 0.5, 10, 1000),
  (4, 'PSI', 2, 'Made-up PSI two (adult cases with procedure set PSI2PR)', 'Made-up test indicator: Made-up PSI two (adult cases with procedure set PSI2PR)', 'Provider', 'Provider', 'PSI2', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'Y', 'N', 'Y', 'Y', 18, 124, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, 0.5, 10, 1000),
  (5, 'PDI', 1, 'Made-up PDI one (child cases with set PDI1DX)', 'Made-up test indicator: Made-up PDI one (child cases with set PDI1DX)', 'Provider', 'Provider', 'PDI1', 'sum_provider_w_denominator', 'Y', 'Y', 'Y', 'N', 'none', 'Y', 'N', 'Y', 'Y', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, 0.5, 10, 1000),
  (6, 'PDI', 2, 'Made-up PDI two (child cases with set PDI2DX)', 'Made-up test indicator: Made-up PDI two (child cases with set PDI2DX)', 'Provider', 'Provider', 'PDI2', 'sum_provider_w_denominator', 'Y', 'Y', 'Y', 'N', 'none', 'Y', 'N', 'Y', 'Y', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, 0.5, 10, 1000),
  (7, 'PQI', 1, 'Made-up PQI one (area admissions with set PQI1DX)', 'Made-up test indicator: Made-up PQI one (area admissions with set PQI1DX)', 'Area', 'Area', 'PQI1', 'sum_area_numerator', 'Y', 'N', 'N', 'N', 'none', 'Y', 'N', 'Y', 'Y', 18, 124, 'N', NULL, NULL, NULL, 'Area Rate', 'Lower', 1000, 0.5, 10, 1000),
  (8, 'PQI', 2, 'Made-up PQI two (area admissions with set PQI2DX)', 'Made-up test indicator: Made-up PQI two (area admissions with set PQI2DX)', 'Area', 'Area', 'PQI2', 'sum_area_numerator', 'Y', 'N', 'N', 'N', 'none', 'Y', 'N', 'Y', 'Y', 18, 124, 'N', NULL, NULL, NULL, 'Area Rate', 'Lower', 1000, 0.5, 10, 1000),
  (9, 'PDI', 5, 'Made-up PDI 5 (hidden; walked by the PDI risk adjustment)', 'Made-up placeholder indicator', 'Provider', 'Provider', 'PDI5', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'N', 'N', 'N', 'N', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, NULL, NULL, NULL),
  (10, 'PDI', 6, 'Made-up PDI 6 (hidden; walked by the PDI risk adjustment)', 'Made-up placeholder indicator', 'Provider', 'Provider', 'PDI6', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'N', 'N', 'N', 'N', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, NULL, NULL, NULL),
  (11, 'PDI', 8, 'Made-up PDI 8 (hidden; walked by the PDI risk adjustment)', 'Made-up placeholder indicator', 'Provider', 'Provider', 'PDI8', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'N', 'N', 'N', 'N', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, NULL, NULL, NULL),
  (12, 'PDI', 9, 'Made-up PDI 9 (hidden; walked by the PDI risk adjustment)', 'Made-up placeholder indicator', 'Provider', 'Provider', 'PDI9', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'N', 'N', 'N', 'N', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, NULL, NULL, NULL),
  (13, 'PDI', 10, 'Made-up PDI 10 (hidden; walked by the PDI risk adjustment)', 'Made-up placeholder indicator', 'Provider', 'Provider', 'PDI10', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'N', 'N', 'N', 'N', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, NULL, NULL, NULL),
  (14, 'PDI', 11, 'Made-up PDI 11 (hidden; walked by the PDI risk adjustment)', 'Made-up placeholder indicator', 'Provider', 'Provider', 'PDI11', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'N', 'N', 'N', 'N', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, NULL, NULL, NULL),
  (15, 'PDI', 12, 'Made-up PDI 12 (hidden; walked by the PDI risk adjustment)', 'Made-up placeholder indicator', 'Provider', 'Provider', 'PDI12', 'sum_provider_w_denominator', 'Y', 'Y', 'N', 'N', 'none', 'N', 'N', 'N', 'N', 0, 17, 'N', NULL, NULL, NULL, 'Rate', 'Lower', 1000, NULL, NULL, NULL);
GO

INSERT INTO indicator_rules (id, task, clause_type, pal_code, diag_set_1, exclusion_number, comorbidity_bit, bool_var) VALUES
  (1, 'Preparation', 'clear provider', NULL, NULL, 0, NULL, NULL),
  (2, 'Preparation', 'clear area', NULL, NULL, 0, NULL, NULL),
  (3, 'Preparation', 'Calculate', NULL, NULL, 0, NULL, NULL),
  (4, 'Preparation', 'set summary keys', NULL, NULL, 0, NULL, NULL),
  (5, 'Preparation', 'set summary keys', NULL, NULL, 0, NULL, NULL),
  (6, 'Preparation', 'set summary keys', NULL, NULL, 0, NULL, NULL),
  (7, 'Preparation', 'Calculate', NULL, NULL, 0, NULL, NULL),
  (8, 'Preparation', 'Calculate', NULL, NULL, 0, NULL, NULL),
  (9, 'Preparation', 'Calculate', NULL, NULL, 0, NULL, NULL),
  (10, 'Preparation', 'Calculate', NULL, NULL, 0, NULL, NULL),
  (11, 'Indicator Flags', 'Clear', NULL, NULL, 0, NULL, NULL),
  (12, 'Summary', 'Clear', NULL, NULL, 0, NULL, NULL),
  (13, 'Indicator Flags', 'Denominator', NULL, NULL, 0, NULL, NULL),
  (14, 'Indicator Flags', 'Numerator', NULL, 'IQI1DX', 0, NULL, NULL),
  (15, 'Summary', 'Summarize', NULL, NULL, 0, NULL, NULL),
  (16, 'Summary', 'Totals', NULL, NULL, 0, NULL, NULL),
  (17, 'Indicator Flags', 'Denominator', NULL, NULL, 0, NULL, NULL),
  (18, 'Indicator Flags', 'Numerator', NULL, 'IQI2DX', 0, NULL, NULL),
  (19, 'Summary', 'Summarize', NULL, NULL, 0, NULL, NULL),
  (20, 'Summary', 'Totals', NULL, NULL, 0, NULL, NULL),
  (21, 'Indicator Flags', 'Clear', NULL, NULL, 0, NULL, NULL),
  (22, 'Summary', 'Clear', NULL, NULL, 0, NULL, NULL),
  (23, 'Indicator Flags', 'Denominator', NULL, NULL, 0, NULL, NULL),
  (24, 'Indicator Flags', 'Numerator', NULL, 'PSI1DX', 0, NULL, NULL),
  (25, 'Summary', 'Summarize', NULL, NULL, 0, NULL, NULL),
  (26, 'Summary', 'Totals', NULL, NULL, 0, NULL, NULL),
  (27, 'Indicator Flags', 'Denominator', NULL, NULL, 0, NULL, NULL),
  (28, 'Indicator Flags', 'Numerator', NULL, 'PSI2PR', 0, NULL, NULL),
  (29, 'Summary', 'Summarize', NULL, NULL, 0, NULL, NULL),
  (30, 'Summary', 'Totals', NULL, NULL, 0, NULL, NULL),
  (31, 'Indicator Flags', 'Clear', NULL, NULL, 0, NULL, NULL),
  (32, 'Summary', 'Clear', NULL, NULL, 0, NULL, NULL),
  (33, 'Indicator Flags', 'Denominator', NULL, NULL, 0, NULL, NULL),
  (34, 'Indicator Flags', 'Numerator', NULL, 'PDI1DX', 0, NULL, NULL),
  (35, 'Summary', 'Summarize', NULL, NULL, 0, NULL, NULL),
  (36, 'Summary', 'Totals', NULL, NULL, 0, NULL, NULL),
  (37, 'Indicator Flags', 'Denominator', NULL, NULL, 0, NULL, NULL),
  (38, 'Indicator Flags', 'Numerator', NULL, 'PDI2DX', 0, NULL, NULL),
  (39, 'Summary', 'Summarize', NULL, NULL, 0, NULL, NULL),
  (40, 'Summary', 'Totals', NULL, NULL, 0, NULL, NULL),
  (41, 'Indicator Flags', 'Clear', NULL, NULL, 0, NULL, NULL),
  (42, 'Summary', 'Clear', NULL, NULL, 0, NULL, NULL),
  (43, 'Indicator Flags', 'Denominator', NULL, NULL, 0, NULL, NULL),
  (44, 'Indicator Flags', 'Numerator', NULL, 'PQI1DX', 0, NULL, NULL),
  (45, 'Summary', 'Summarize', NULL, NULL, 0, NULL, NULL),
  (46, 'Summary', 'Totals', NULL, NULL, 0, NULL, NULL),
  (47, 'Indicator Flags', 'Denominator', NULL, NULL, 0, NULL, NULL),
  (48, 'Indicator Flags', 'Numerator', NULL, 'PQI2DX', 0, NULL, NULL),
  (49, 'Summary', 'Summarize', NULL, NULL, 0, NULL, NULL),
  (50, 'Summary', 'Totals', NULL, NULL, 0, NULL, NULL),
  (51, 'Risk Adjustment', 'MCMC', NULL, NULL, 0, NULL, NULL),
  (52, 'Summary', 'Expected', NULL, NULL, 0, NULL, NULL);
GO

INSERT INTO indicator_sql (id, module, indicator_number, sql, rule_id, sort_order) VALUES
  (1, NULL, NULL, 'DELETE sum_provider_keys', 1, 10),
  (2, NULL, NULL, 'DELETE sum_area_keys', 2, 20),
  (3, NULL, NULL, 'UPDATE discharge_main SET age_cat = (SELECT MIN(lac.id) FROM lookup_age_cat lac WHERE discharge_main.age BETWEEN lac.rangemin AND lac.rangemax)', 3, 30),
  (4, NULL, NULL, 'UPDATE discharge_main SET provider_key_id = row_number, area_key_id = row_number', 4, 40),
  (5, NULL, NULL, 'INSERT INTO sum_provider_keys (id, hospid, year, dqtr, age_cat, sex, race, race_text, payer, pstco, num_rows) SELECT row_number, hospid, year, dqtr, age_cat, sex, race, '''', payer, pstco, 1 FROM discharge_main', 5, 50),
  (6, NULL, NULL, 'INSERT INTO sum_area_keys (id, pstco, age_cat, sex, race, race_text, year, dqtr, num_rows) SELECT row_number, pstco, age_cat, sex, race, '''', year, dqtr, 1 FROM discharge_main', 6, 60),
  (7, NULL, NULL, 'DELETE lookup_year_quarter WHERE NOT EXISTS (SELECT * FROM discharge_main dm WHERE dm.year = lookup_year_quarter.year AND dm.dqtr = lookup_year_quarter.dqtr); INSERT INTO lookup_year_quarter (year, dqtr, num_rows, is_selected_provider, is_selected_area, census_pop_year, population_multiplier) SELECT dm.year, dm.dqtr, 0, ''Y'', ''Y'', CASE WHEN dm.year > 2017 THEN 2017 WHEN dm.year < 1995 THEN 1995 ELSE dm.year END, 1.0 FROM discharge_main dm WHERE dm.year IS NOT NULL AND dm.dqtr IS NOT NULL AND NOT EXISTS (SELECT * FROM lookup_year_quarter yq WHERE yq.year = dm.year AND yq.dqtr = dm.dqtr) GROUP BY dm.year, dm.dqtr', 7, 70),
  (8, NULL, NULL, 'UPDATE lookup_year_quarter SET num_rows = (SELECT COUNT(*) FROM discharge_main dm WHERE dm.year = lookup_year_quarter.year AND dm.dqtr = lookup_year_quarter.dqtr)', 8, 80),
  (9, NULL, NULL, 'INSERT INTO lookup_hospital (hospid, hospstco, name, num_discharges, is_selected, user_edited) SELECT dm.hospid, MIN(dm.pstco), dm.hospid, 0, ''Y'', ''N'' FROM discharge_main dm WHERE dm.hospid IS NOT NULL AND NOT EXISTS (SELECT * FROM lookup_hospital h WHERE h.hospid = dm.hospid) GROUP BY dm.hospid', 9, 90),
  (10, NULL, NULL, 'UPDATE lookup_hospital SET num_discharges = (SELECT COUNT(*) FROM discharge_main dm WHERE dm.hospid = lookup_hospital.hospid)', 10, 100),
  (11, 'IQI', 1, 'UPDATE discharge_main SET IQI1 = NULL, IQI1_pal = NULL, IQI2 = NULL, IQI2_pal = NULL', 11, 110),
  (12, 'IQI', 1, 'DELETE sum_provider_w_denominator WHERE indicator_id IN (1, 2)', 12, 120),
  (13, 'IQI', 1, 'UPDATE discharge_main SET IQI1 = 0 WHERE age BETWEEN 18 AND 124', 13, 130),
  (14, 'IQI', 1, 'UPDATE discharge_main SET IQI1 = 1 WHERE IQI1 = 0 AND EXISTS (SELECT * FROM discharge_diagnoses dd JOIN icd10cm_codes cc ON cc.code = dd.code WHERE dd.row_number = discharge_main.row_number AND cc.set_name = ''IQI1DX'')', 14, 140),
  (15, 'IQI', 1, 'INSERT INTO sum_provider_w_denominator (stratifier_key_id, indicator_id, numerator, denominator) SELECT provider_key_id, 1, SUM(CASE WHEN IQI1 = 1 THEN 1 ELSE 0 END), COUNT(*) FROM discharge_main WHERE IQI1 IS NOT NULL GROUP BY provider_key_id', 15, 150),
  (16, 'IQI', 1, 'UPDATE indicators SET total_numerator = (SELECT COUNT(*) FROM discharge_main WHERE IQI1 = 1), total_denominator = (SELECT COUNT(*) FROM discharge_main WHERE IQI1 IS NOT NULL) WHERE id = 1', 16, 160),
  (17, 'IQI', 2, 'UPDATE discharge_main SET IQI2 = 0 WHERE age BETWEEN 18 AND 124', 17, 170),
  (18, 'IQI', 2, 'UPDATE discharge_main SET IQI2 = 1 WHERE IQI2 = 0 AND EXISTS (SELECT * FROM discharge_diagnoses dd JOIN icd10cm_codes cc ON cc.code = dd.code WHERE dd.row_number = discharge_main.row_number AND cc.set_name = ''IQI2DX'')', 18, 180),
  (19, 'IQI', 2, 'INSERT INTO sum_provider_w_denominator (stratifier_key_id, indicator_id, numerator, denominator) SELECT provider_key_id, 2, SUM(CASE WHEN IQI2 = 1 THEN 1 ELSE 0 END), COUNT(*) FROM discharge_main WHERE IQI2 IS NOT NULL GROUP BY provider_key_id', 19, 190),
  (20, 'IQI', 2, 'UPDATE indicators SET total_numerator = (SELECT COUNT(*) FROM discharge_main WHERE IQI2 = 1), total_denominator = (SELECT COUNT(*) FROM discharge_main WHERE IQI2 IS NOT NULL) WHERE id = 2', 20, 200),
  (21, 'PSI', 1, 'UPDATE discharge_main SET PSI1 = NULL, PSI1_pal = NULL, PSI2 = NULL, PSI2_pal = NULL', 21, 210),
  (22, 'PSI', 1, 'DELETE sum_provider_w_denominator WHERE indicator_id IN (3, 4)', 22, 220),
  (23, 'PSI', 1, 'UPDATE discharge_main SET PSI1 = 0 WHERE age BETWEEN 18 AND 124', 23, 230),
  (24, 'PSI', 1, 'UPDATE discharge_main SET PSI1 = 1 WHERE PSI1 = 0 AND EXISTS (SELECT * FROM discharge_diagnoses dd JOIN icd10cm_codes cc ON cc.code = dd.code WHERE dd.row_number = discharge_main.row_number AND cc.set_name = ''PSI1DX'')', 24, 240),
  (25, 'PSI', 1, 'INSERT INTO sum_provider_w_denominator (stratifier_key_id, indicator_id, numerator, denominator) SELECT provider_key_id, 3, SUM(CASE WHEN PSI1 = 1 THEN 1 ELSE 0 END), COUNT(*) FROM discharge_main WHERE PSI1 IS NOT NULL GROUP BY provider_key_id', 25, 250),
  (26, 'PSI', 1, 'UPDATE indicators SET total_numerator = (SELECT COUNT(*) FROM discharge_main WHERE PSI1 = 1), total_denominator = (SELECT COUNT(*) FROM discharge_main WHERE PSI1 IS NOT NULL) WHERE id = 3', 26, 260),
  (27, 'PSI', 2, 'UPDATE discharge_main SET PSI2 = 0 WHERE age BETWEEN 18 AND 124', 27, 270),
  (28, 'PSI', 2, 'UPDATE discharge_main SET PSI2 = 1 WHERE PSI2 = 0 AND EXISTS (SELECT * FROM discharge_procedures dp JOIN icd10cm_codes cc ON cc.code = dp.code WHERE dp.row_number = discharge_main.row_number AND cc.set_name = ''PSI2PR'')', 28, 280),
  (29, 'PSI', 2, 'INSERT INTO sum_provider_w_denominator (stratifier_key_id, indicator_id, numerator, denominator) SELECT provider_key_id, 4, SUM(CASE WHEN PSI2 = 1 THEN 1 ELSE 0 END), COUNT(*) FROM discharge_main WHERE PSI2 IS NOT NULL GROUP BY provider_key_id', 29, 290),
  (30, 'PSI', 2, 'UPDATE indicators SET total_numerator = (SELECT COUNT(*) FROM discharge_main WHERE PSI2 = 1), total_denominator = (SELECT COUNT(*) FROM discharge_main WHERE PSI2 IS NOT NULL) WHERE id = 4', 30, 300),
  (31, 'PDI', 1, 'UPDATE discharge_main SET PDI1 = NULL, PDI1_pal = NULL, PDI2 = NULL, PDI2_pal = NULL', 31, 310),
  (32, 'PDI', 1, 'DELETE sum_provider_w_denominator WHERE indicator_id IN (5, 6)', 32, 320),
  (33, 'PDI', 1, 'UPDATE discharge_main SET PDI1 = 0 WHERE age BETWEEN 0 AND 17', 33, 330),
  (34, 'PDI', 1, 'UPDATE discharge_main SET PDI1 = 1 WHERE PDI1 = 0 AND EXISTS (SELECT * FROM discharge_diagnoses dd JOIN icd10cm_codes cc ON cc.code = dd.code WHERE dd.row_number = discharge_main.row_number AND cc.set_name = ''PDI1DX'')', 34, 340),
  (35, 'PDI', 1, 'INSERT INTO sum_provider_w_denominator (stratifier_key_id, indicator_id, numerator, denominator) SELECT provider_key_id, 5, SUM(CASE WHEN PDI1 = 1 THEN 1 ELSE 0 END), COUNT(*) FROM discharge_main WHERE PDI1 IS NOT NULL GROUP BY provider_key_id', 35, 350),
  (36, 'PDI', 1, 'UPDATE indicators SET total_numerator = (SELECT COUNT(*) FROM discharge_main WHERE PDI1 = 1), total_denominator = (SELECT COUNT(*) FROM discharge_main WHERE PDI1 IS NOT NULL) WHERE id = 5', 36, 360),
  (37, 'PDI', 2, 'UPDATE discharge_main SET PDI2 = 0 WHERE age BETWEEN 0 AND 17', 37, 370),
  (38, 'PDI', 2, 'UPDATE discharge_main SET PDI2 = 1 WHERE PDI2 = 0 AND EXISTS (SELECT * FROM discharge_diagnoses dd JOIN icd10cm_codes cc ON cc.code = dd.code WHERE dd.row_number = discharge_main.row_number AND cc.set_name = ''PDI2DX'')', 38, 380),
  (39, 'PDI', 2, 'INSERT INTO sum_provider_w_denominator (stratifier_key_id, indicator_id, numerator, denominator) SELECT provider_key_id, 6, SUM(CASE WHEN PDI2 = 1 THEN 1 ELSE 0 END), COUNT(*) FROM discharge_main WHERE PDI2 IS NOT NULL GROUP BY provider_key_id', 39, 390),
  (40, 'PDI', 2, 'UPDATE indicators SET total_numerator = (SELECT COUNT(*) FROM discharge_main WHERE PDI2 = 1), total_denominator = (SELECT COUNT(*) FROM discharge_main WHERE PDI2 IS NOT NULL) WHERE id = 6', 40, 400),
  (41, 'PQI', 1, 'UPDATE discharge_main SET PQI1 = NULL, PQI1_pal = NULL, PQI2 = NULL, PQI2_pal = NULL', 41, 410),
  (42, 'PQI', 1, 'DELETE sum_area_numerator WHERE indicator_id IN (7, 8)', 42, 420),
  (43, 'PQI', 1, 'UPDATE discharge_main SET PQI1 = 0 WHERE age BETWEEN 18 AND 124', 43, 430),
  (44, 'PQI', 1, 'UPDATE discharge_main SET PQI1 = 1 WHERE PQI1 = 0 AND EXISTS (SELECT * FROM discharge_diagnoses dd JOIN icd10cm_codes cc ON cc.code = dd.code WHERE dd.row_number = discharge_main.row_number AND cc.set_name = ''PQI1DX'')', 44, 440),
  (45, 'PQI', 1, 'INSERT INTO sum_area_numerator (stratifier_key_id, indicator_id, numerator) SELECT area_key_id, 7, COUNT(*) FROM discharge_main WHERE PQI1 = 1 GROUP BY area_key_id', 45, 450),
  (46, 'PQI', 1, 'UPDATE indicators SET total_numerator = (SELECT COUNT(*) FROM discharge_main WHERE PQI1 = 1) WHERE id = 7', 46, 460),
  (47, 'PQI', 2, 'UPDATE discharge_main SET PQI2 = 0 WHERE age BETWEEN 18 AND 124', 47, 470),
  (48, 'PQI', 2, 'UPDATE discharge_main SET PQI2 = 1 WHERE PQI2 = 0 AND EXISTS (SELECT * FROM discharge_diagnoses dd JOIN icd10cm_codes cc ON cc.code = dd.code WHERE dd.row_number = discharge_main.row_number AND cc.set_name = ''PQI2DX'')', 48, 480),
  (49, 'PQI', 2, 'INSERT INTO sum_area_numerator (stratifier_key_id, indicator_id, numerator) SELECT area_key_id, 8, COUNT(*) FROM discharge_main WHERE PQI2 = 1 GROUP BY area_key_id', 49, 490),
  (50, 'PQI', 2, 'UPDATE indicators SET total_numerator = (SELECT COUNT(*) FROM discharge_main WHERE PQI2 = 1) WHERE id = 8', 50, 500),
  (51, 'PDI', 1, '-- risk adjustment: run by the program (discharge_expected)', 51, 510),
  (52, 'PDI', 1, 'UPDATE sum_provider_w_denominator SET expected_numerator = (SELECT SUM(de.wtd_num) FROM discharge_expected de JOIN discharge_main dm ON dm.row_number = de.row_number WHERE dm.provider_key_id = sum_provider_w_denominator.stratifier_key_id AND de.indicator_id = sum_provider_w_denominator.indicator_id), expected_dse = (SELECT SUM(de.weight) FROM discharge_expected de JOIN discharge_main dm ON dm.row_number = de.row_number WHERE dm.provider_key_id = sum_provider_w_denominator.stratifier_key_id AND de.indicator_id = sum_provider_w_denominator.indicator_id) WHERE indicator_id IN (5, 6)', 52, 520);
GO

INSERT INTO indicator_rates (indicator_id, module, indicator_number, has_poa, has_povcat, pop_rate, signal, pop_rate_wopoa, signal_wopoa, intercept_term, intercept_term_wopoa) VALUES
  (1, 'IQI', 1, 'X', 'X', 0.03, 0.0001, 0.03, 0.0001, -3.5, -3.5),
  (2, 'IQI', 2, 'X', 'X', 0.04, 0.0001, 0.04, 0.0001, -3.5, -3.5),
  (3, 'PSI', 1, 'X', 'X', 0.02, 0.0001, 0.02, 0.0001, -3.5, -3.5),
  (4, 'PSI', 2, 'X', 'X', 0.03, 0.0001, 0.03, 0.0001, -3.5, -3.5),
  (5, 'PDI', 1, 'X', 'X', 0.04, 0.0001, 0.04, 0.0001, -3.5, -3.5),
  (6, 'PDI', 2, 'X', 'X', 0.02, 0.0001, 0.02, 0.0001, -3.5, -3.5),
  (7, 'PQI', 1, 'X', 'X', 0.03, 0.0001, 0.03, 0.0001, -3.5, -3.5),
  (8, 'PQI', 2, 'X', 'X', 0.04, 0.0001, 0.04, 0.0001, -3.5, -3.5);
GO

INSERT INTO indicator_constants (module, indicator_number, pop_rate, signal, noise) VALUES
  ('IQI', 1, 0.02, 0.0001, 0.02),
  ('IQI', 2, 0.02, 0.0001, 0.02),
  ('PSI', 1, 0.02, 0.0001, 0.02),
  ('PSI', 2, 0.02, 0.0001, 0.02),
  ('PDI', 1, 0.02, 0.0001, 0.02),
  ('PDI', 2, 0.02, 0.0001, 0.02),
  ('PQI', 1, 0.02, 0.0001, 0.02),
  ('PQI', 2, 0.02, 0.0001, 0.02);
GO

INSERT INTO ra_parameters (has_poa) VALUES
  ('Y');
GO

INSERT INTO comorbidities (id, name, discharge_var, mask, visible) VALUES
  (1, 'CHF', 'comorb_flag1', 1, 'Y'),
  (2, 'NEURO', 'comorb_flag1', 2, 'Y'),
  (3, 'CHRNLUNG', 'comorb_flag2', 1, 'Y');
GO

INSERT INTO composites (id, module, name, short_name, is_selected, is_selected_2) VALUES
  (1, 'PSI', 'Made-up PSI composite', 'PSIC1', 'N', 'N'),
  (2, 'PQI', 'Made-up PQI composite', 'PQIC1', 'N', 'N');
GO

INSERT INTO composite_indicators (composite_id, module, indicator_number, weight, weight_wopoa, weight_default, weight_wopoa_default) VALUES
  (1, 'PSI', 1, 0.5, 0.5, 0.5, 0.5),
  (1, 'PSI', 2, 0.5, 0.5, 0.5, 0.5),
  (2, 'PQI', 1, 0.5, 0.5, 0.5, 0.5),
  (2, 'PQI', 2, 0.5, 0.5, 0.5, 0.5);
GO

-- The upper triangle of each composite's signal matrix, five values a row: (1,1), (1,2), (2,2)
INSERT INTO lookup_signal_array (composite_id, UsePOA, row, column_1, column_2, column_3, column_4, column_5) VALUES
  (1, 0, 1, 0.0001, 2e-05, 0.0001, NULL, NULL),
  (1, 1, 1, 0.0001, 2e-05, 0.0001, NULL, NULL),
  (2, 0, 1, 0.0001, 2e-05, 0.0001, NULL, NULL),
  (2, 1, 1, 0.0001, 2e-05, 0.0001, NULL, NULL);
GO

INSERT INTO lookup_age_cat (id, name, rangemin, rangemax) VALUES
  (1, '0 to 4', 0, 4),
  (2, '5 to 17', 5, 17),
  (3, '18 to 39', 18, 39),
  (4, '40 to 64', 40, 64),
  (5, '65 and older', 65, 124);
GO

INSERT INTO lookup_age (age, age_cat_id) VALUES
  (0, 1),
  (1, 1),
  (2, 1),
  (3, 1),
  (4, 1),
  (5, 2),
  (6, 2),
  (7, 2),
  (8, 2),
  (9, 2),
  (10, 2),
  (11, 2),
  (12, 2),
  (13, 2),
  (14, 2),
  (15, 2),
  (16, 2),
  (17, 2),
  (18, 3),
  (19, 3),
  (20, 3),
  (21, 3),
  (22, 3),
  (23, 3),
  (24, 3),
  (25, 3),
  (26, 3),
  (27, 3),
  (28, 3),
  (29, 3),
  (30, 3),
  (31, 3),
  (32, 3),
  (33, 3),
  (34, 3),
  (35, 3),
  (36, 3),
  (37, 3),
  (38, 3),
  (39, 3),
  (40, 4),
  (41, 4),
  (42, 4),
  (43, 4),
  (44, 4),
  (45, 4),
  (46, 4),
  (47, 4),
  (48, 4),
  (49, 4),
  (50, 4),
  (51, 4),
  (52, 4),
  (53, 4),
  (54, 4),
  (55, 4),
  (56, 4),
  (57, 4),
  (58, 4),
  (59, 4),
  (60, 4),
  (61, 4),
  (62, 4),
  (63, 4),
  (64, 4),
  (65, 5),
  (66, 5),
  (67, 5),
  (68, 5),
  (69, 5),
  (70, 5),
  (71, 5),
  (72, 5),
  (73, 5),
  (74, 5),
  (75, 5),
  (76, 5),
  (77, 5),
  (78, 5),
  (79, 5),
  (80, 5),
  (81, 5),
  (82, 5),
  (83, 5),
  (84, 5),
  (85, 5),
  (86, 5),
  (87, 5),
  (88, 5),
  (89, 5),
  (90, 5),
  (91, 5),
  (92, 5),
  (93, 5),
  (94, 5),
  (95, 5),
  (96, 5),
  (97, 5),
  (98, 5),
  (99, 5),
  (100, 5),
  (101, 5),
  (102, 5),
  (103, 5),
  (104, 5),
  (105, 5),
  (106, 5),
  (107, 5),
  (108, 5),
  (109, 5),
  (110, 5),
  (111, 5),
  (112, 5),
  (113, 5),
  (114, 5),
  (115, 5),
  (116, 5),
  (117, 5),
  (118, 5),
  (119, 5),
  (120, 5),
  (121, 5),
  (122, 5),
  (123, 5),
  (124, 5);
GO

INSERT INTO lookup_sex_cat (id, name) VALUES
  (1, 'Male'),
  (2, 'Female');
GO

INSERT INTO lookup_race_cat (id, name) VALUES
  (1, 'Race group 1'),
  (2, 'Race group 2'),
  (3, 'Race group 3'),
  (4, 'Race group 4'),
  (5, 'Race group 5'),
  (6, 'Other');
GO

INSERT INTO lookup_quarter (id, name) VALUES
  (1, 'Q1'),
  (2, 'Q2'),
  (3, 'Q3'),
  (4, 'Q4');
GO

INSERT INTO lookup_area_year (year) VALUES
  (2015),
  (2016),
  (2017);
GO

INSERT INTO lookup_county (fips_stco, county_desc, state_long_desc, pov_cat, fips_state, ma_1999, ma_2003) VALUES
  (99001, 'Alder County', 'Test State', 1, 99, 9901, 9901),
  (99003, 'Birch County', 'Test State', 2, 99, 9901, 9901),
  (99005, 'Cedar County', 'Test State', 3, 99, 9902, 9902),
  (98001, 'Dogwood County', 'Other Test State', 1, 98, 9801, 9801);
GO

INSERT INTO lookup_mdc (mdc, name) VALUES
  (1, 'Made-up MDC one'),
  (2, 'Made-up MDC two'),
  (3, 'Made-up MDC three');
GO

INSERT INTO lookup_drg (mdc, drg) VALUES
  (1, 1),
  (1, 2),
  (2, 3),
  (3, 4);
GO

INSERT INTO lookup_msdrg (mdc, ms_drg, mdrg, drg) VALUES
  (1, 1, 101, 1),
  (1, 2, 102, 2),
  (2, 3, 201, 3),
  (3, 4, 301, 4);
GO

INSERT INTO stratifiers (id, name, column_name, text_column_name, lookup_table, strat_desc, geo_id, geo_name, geo_digits, disallow_ra_rate) VALUES
  (1, 'Hospital ID', 'hospid', NULL, NULL, NULL, NULL, NULL, NULL, 'N'),
  (2, 'Year', 'year', NULL, NULL, NULL, NULL, NULL, NULL, 'N'),
  (3, 'Quarter', 'dqtr', NULL, NULL, NULL, NULL, NULL, NULL, 'N'),
  (4, 'Five Year Age Group', 'age_cat', NULL, 'lookup_age_cat', 'name', NULL, NULL, NULL, 'N'),
  (5, 'Sex', 'sex', NULL, 'lookup_sex_cat', 'name', NULL, NULL, NULL, 'N'),
  (6, 'Race', 'race', 'race_text', 'lookup_race_cat', 'name', NULL, NULL, NULL, 'N'),
  (7, 'Payer', 'payer', NULL, NULL, NULL, NULL, NULL, NULL, 'N'),
  (8, 'County', 'pstco', NULL, NULL, NULL, 'fips_stco', 'county_desc', 5, 'N'),
  (9, 'State', 'pstco', NULL, NULL, NULL, 'fips_state', 'state_long_desc', 2, 'N');
GO

INSERT INTO stratifier_groups (group_number, group_target, sort_order, strat_id) VALUES
  (1, 'Provider', 1, 1),
  (1, 'Area', 1, 8);
GO

INSERT INTO sample_indicators (module, indicator_number, sample_type, sampling_probability, sample_id_prefix) VALUES
  ('IQI', 1, 'Flagged Cases', 0, 'IQI1F');
GO

INSERT INTO ind_agecat_fraction (module, indicator_number, age_cat, pop_fraction) VALUES
  ('PQI', 1, 3, 1.0),
  ('PQI', 2, 3, 1.0);
GO

INSERT INTO dataset_columns (target_column, database_column, database_table, database_num, target_type, source, max_length, min_string_length, max_string_length, int_bytes, min_val, max_val, is_required, expect_leading_0, paired_null_check, warn_on_decimals, set_nulls_to_zero, sort_order) VALUES
  ('Key', 'key_id', 'discharge_main', NULL, 'STRING', 'FILE', 50, 1, 50, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 1),
  ('Hospital ID', 'hospid', 'discharge_main', NULL, 'STRING', 'FILE', 12, 1, 12, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 2),
  ('Age', 'age', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 0, 124, 'N', 'N', NULL, 'Y', 'N', 3),
  ('Age in Days', 'ageday', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 0, 365, 'N', 'N', NULL, 'Y', 'N', 4),
  ('Sex', 'sex', 'discharge_main', NULL, 'ENUM', 'FILE', NULL, NULL, NULL, NULL, 0, 2, 'N', 'N', NULL, 'N', 'N', 5),
  ('Race', 'race', 'discharge_main', NULL, 'ENUM', 'FILE', NULL, NULL, NULL, NULL, 0, 6, 'N', 'N', NULL, 'N', 'N', 6),
  ('Primary Payer', 'payer', 'discharge_main', NULL, 'ENUM', 'FILE', NULL, NULL, NULL, NULL, 0, 6, 'N', 'N', NULL, 'N', 'N', 7),
  ('Patient State/County Code', 'pstco', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 4, 0, 99999, 'N', 'Y', NULL, 'N', 'N', 8),
  ('Hospital State/County Code', 'hospstco', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 4, 0, 99999, 'N', 'Y', NULL, 'N', 'N', 9),
  ('Discharge Year', 'year', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 1990, 2030, 'N', 'N', NULL, 'N', 'N', 10),
  ('Discharge Quarter', 'dqtr', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 1, 1, 4, 'N', 'N', NULL, 'N', 'N', 11),
  ('Admission Type', 'atype', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 1, 0, 9, 'N', 'N', NULL, 'N', 'N', 12),
  ('Admission Source', 'asource', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 1, 0, 9, 'N', 'N', NULL, 'N', 'N', 13),
  ('Point of Origin', 'point_of_origin', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 1, 0, 9, 'N', 'N', NULL, 'N', 'N', 14),
  ('Discharge Disposition', 'disp', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 0, 99, 'N', 'N', NULL, 'N', 'N', 15),
  ('Length of Stay', 'los', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 4, 0, 9999, 'N', 'N', NULL, 'Y', 'N', 16),
  ('Diagnosis Related Group', 'drg', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 0, 999, 'N', 'N', NULL, 'N', 'N', 17),
  ('Major Diagnostic Category', 'mdc', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 0, 25, 'N', 'N', NULL, 'N', 'N', 18),
  ('Birth Weight Grams', 'brthwgt', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 4, 0, 9999, 'N', 'N', NULL, 'N', 'N', 19),
  ('APR-DRG', 'apr_drg', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 0, 999, 'N', 'N', NULL, 'N', 'N', 20),
  ('APR-DRG Severity of Illness', 'severity', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 1, 0, 4, 'N', 'N', NULL, 'N', 'N', 21),
  ('APR-DRG Risk of Mortality', 'riskmort', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 1, 0, 4, 'N', 'N', NULL, 'N', 'N', 22),
  ('Diagnosis Code 1', 'code', 'discharge_diagnoses', 1, 'STRING', 'FILE', 10, 1, 10, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 23),
  ('Present on Admission 1', 'poa', 'discharge_diagnoses', 1, 'STRING', 'FILE', 2, 1, 2, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 24),
  ('Diagnosis Code 2', 'code', 'discharge_diagnoses', 2, 'STRING', 'FILE', 10, 1, 10, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 25),
  ('Present on Admission 2', 'poa', 'discharge_diagnoses', 2, 'STRING', 'FILE', 2, 1, 2, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 26),
  ('Diagnosis Code 3', 'code', 'discharge_diagnoses', 3, 'STRING', 'FILE', 10, 1, 10, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 27),
  ('Present on Admission 3', 'poa', 'discharge_diagnoses', 3, 'STRING', 'FILE', 2, 1, 2, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 28),
  ('Diagnosis Code 4', 'code', 'discharge_diagnoses', 4, 'STRING', 'FILE', 10, 1, 10, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 29),
  ('Present on Admission 4', 'poa', 'discharge_diagnoses', 4, 'STRING', 'FILE', 2, 1, 2, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 30),
  ('Diagnosis Code 5', 'code', 'discharge_diagnoses', 5, 'STRING', 'FILE', 10, 1, 10, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 31),
  ('Present on Admission 5', 'poa', 'discharge_diagnoses', 5, 'STRING', 'FILE', 2, 1, 2, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 32),
  ('Procedure Code 1', 'code', 'discharge_procedures', 1, 'STRING', 'FILE', 10, 1, 10, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 33),
  ('Procedure Day 1', 'prday', 'discharge_procedures', 1, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, -999, 999, 'N', 'N', NULL, 'N', 'N', 34),
  ('Procedure Code 2', 'code', 'discharge_procedures', 2, 'STRING', 'FILE', 10, 1, 10, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 35),
  ('Procedure Day 2', 'prday', 'discharge_procedures', 2, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, -999, 999, 'N', 'N', NULL, 'N', 'N', 36),
  ('Procedure Code 3', 'code', 'discharge_procedures', 3, 'STRING', 'FILE', 10, 1, 10, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 37),
  ('Procedure Day 3', 'prday', 'discharge_procedures', 3, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, -999, 999, 'N', 'N', NULL, 'N', 'N', 38),
  ('Patient ID', 'patient_id', 'discharge_patient_id', NULL, 'STRING', 'FILE', 50, 1, 50, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 39),
  ('Birth Date', 'birth_date', 'discharge_patient_id', NULL, 'DATE', 'FILE', NULL, NULL, NULL, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 40),
  ('Admission Date', 'admit_date', 'discharge_patient_id', NULL, 'DATE', 'FILE', NULL, NULL, NULL, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 41),
  ('Discharge Date', 'discharge_date', 'discharge_patient_id', NULL, 'DATE', 'FILE', NULL, NULL, NULL, NULL, NULL, NULL, 'N', 'N', NULL, 'N', 'N', 42);
GO

-- The columns the import reads by name besides the file's (FileReaderScreen.SetKeyColumnLocations, DataLoaderConfiguration)
INSERT INTO dataset_columns (target_column, database_column, database_table, database_num, target_type, source, max_length, min_string_length, max_string_length, int_bytes, min_val, max_val, is_required, expect_leading_0, paired_null_check, warn_on_decimals, set_nulls_to_zero, sort_order) VALUES
  ('MS DRG', 'ms_drg', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 0, 999, 'N', 'N', NULL, 'N', 'N', 43),
  ('DRG Version', 'drgver', 'discharge_main', NULL, 'INTEGER', 'FILE', NULL, NULL, NULL, 2, 0, 99, 'N', 'N', NULL, 'N', 'N', 44),
  ('ICD VER', 'icdver', 'discharge_main', NULL, 'INTEGER', 'CALCULATED', NULL, NULL, NULL, 2, 0, 99, 'N', 'N', NULL, 'N', 'N', 45),
  ('XPR-DRG Risk of Mortality', 'xriskmort', 'discharge_main', NULL, 'INTEGER', 'CALCULATED', NULL, NULL, NULL, 1, 0, 4, 'N', 'N', NULL, 'N', 'N', 46);
GO

INSERT INTO dataset_values (id, target_column, description) VALUES
  (0, 'Sex', 'Missing'),
  (1, 'Sex', 'Male'),
  (2, 'Sex', 'Female'),
  (1, 'Race', 'Race group 1'),
  (2, 'Race', 'Race group 2'),
  (3, 'Race', 'Race group 3'),
  (4, 'Race', 'Race group 4'),
  (5, 'Race', 'Race group 5'),
  (6, 'Race', 'Other'),
  (0, 'Race', 'Missing'),
  (1, 'Primary Payer', 'Payer group 1'),
  (2, 'Primary Payer', 'Payer group 2'),
  (3, 'Primary Payer', 'Payer group 3'),
  (4, 'Primary Payer', 'Payer group 4'),
  (5, 'Primary Payer', 'Payer group 5'),
  (6, 'Primary Payer', 'Payer group 6'),
  (0, 'Primary Payer', 'Missing');
GO

INSERT INTO automatch_columns (column_heading, target_column) VALUES
  ('KEY', 'Key'),
  ('HOSPID', 'Hospital ID'),
  ('AGE', 'Age'),
  ('AGEDAY', 'Age in Days'),
  ('SEX', 'Sex'),
  ('RACE', 'Race'),
  ('PAY1', 'Primary Payer'),
  ('PSTCO', 'Patient State/County Code'),
  ('HOSPSTCO', 'Hospital State/County Code'),
  ('YEAR', 'Discharge Year'),
  ('DQTR', 'Discharge Quarter'),
  ('ATYPE', 'Admission Type'),
  ('ASOURCE', 'Admission Source'),
  ('POINTOFORIGINUB04', 'Point of Origin'),
  ('DISP', 'Discharge Disposition'),
  ('LOS', 'Length of Stay'),
  ('DRG', 'Diagnosis Related Group'),
  ('MDC', 'Major Diagnostic Category'),
  ('DX1', 'Diagnosis Code 1'),
  ('DX2', 'Diagnosis Code 2'),
  ('DX3', 'Diagnosis Code 3'),
  ('DX4', 'Diagnosis Code 4'),
  ('DX5', 'Diagnosis Code 5'),
  ('DXPOA1', 'Present on Admission 1'),
  ('DXPOA2', 'Present on Admission 2'),
  ('DXPOA3', 'Present on Admission 3'),
  ('DXPOA4', 'Present on Admission 4'),
  ('DXPOA5', 'Present on Admission 5'),
  ('PR1', 'Procedure Code 1'),
  ('PR2', 'Procedure Code 2'),
  ('PR3', 'Procedure Code 3'),
  ('PRDAY1', 'Procedure Day 1'),
  ('PRDAY2', 'Procedure Day 2'),
  ('PRDAY3', 'Procedure Day 3');
GO

-- Made-up county populations for the area reports (two counties, adults, one race group)
INSERT INTO area_population (fips_stco, sex_cat, age_cat, race_cat, pop_2015, pop_2016, pop_2017) VALUES
  (99001, 1, 3, 1, 1000, 1000, 1000),
  (99001, 1, 4, 1, 1000, 1000, 1000),
  (99001, 2, 3, 1, 1000, 1000, 1000),
  (99001, 2, 4, 1, 1000, 1000, 1000),
  (99003, 1, 3, 1, 2000, 2000, 2000),
  (99003, 1, 4, 1, 2000, 2000, 2000),
  (99003, 2, 3, 1, 2000, 2000, 2000),
  (99003, 2, 4, 1, 2000, 2000, 2000);
GO
