-- QUALANIX database: the tables the programs read and write (plain form, made up for this project).
-- Batches end at lines holding only GO.

CREATE TABLE qi_options (
  name varchar(100) NOT NULL PRIMARY KEY,
  int_val int,
  bool_val char(1),
  string_val varchar(255),
  bigint_val bigint
);
GO

CREATE TABLE stage (
  col1 varchar(50),
  col2 varchar(50),
  col3 varchar(50),
  col4 varchar(50),
  col5 varchar(50),
  col6 varchar(50),
  col7 varchar(50),
  col8 varchar(50),
  col9 varchar(50),
  col10 varchar(50),
  col11 varchar(50),
  col12 varchar(50),
  col13 varchar(50),
  col14 varchar(50),
  col15 varchar(50),
  col16 varchar(50),
  col17 varchar(50),
  col18 varchar(50),
  col19 varchar(50),
  col20 varchar(50),
  col21 varchar(50),
  col22 varchar(50),
  col23 varchar(50),
  col24 varchar(50),
  col25 varchar(50),
  col26 varchar(50),
  col27 varchar(50),
  col28 varchar(50),
  col29 varchar(50),
  col30 varchar(50),
  col31 varchar(50),
  col32 varchar(50),
  col33 varchar(50),
  col34 varchar(50),
  col35 varchar(50),
  col36 varchar(50),
  col37 varchar(50),
  col38 varchar(50),
  col39 varchar(50),
  col40 varchar(50),
  col41 varchar(50),
  col42 varchar(50),
  col43 varchar(50),
  col44 varchar(50),
  col45 varchar(50),
  col46 varchar(50),
  col47 varchar(50),
  col48 varchar(50),
  col49 varchar(50),
  col50 varchar(50),
  col51 varchar(50),
  col52 varchar(50),
  col53 varchar(50),
  col54 varchar(50),
  col55 varchar(50),
  col56 varchar(50),
  col57 varchar(50),
  col58 varchar(50),
  col59 varchar(50),
  col60 varchar(50),
  col61 varchar(50),
  col62 varchar(50),
  col63 varchar(50),
  col64 varchar(50),
  col65 varchar(50),
  col66 varchar(50),
  col67 varchar(50),
  col68 varchar(50),
  col69 varchar(50),
  col70 varchar(50),
  col71 varchar(50),
  col72 varchar(50),
  col73 varchar(50),
  col74 varchar(50),
  col75 varchar(50),
  col76 varchar(50),
  col77 varchar(50),
  col78 varchar(50),
  col79 varchar(50),
  col80 varchar(50),
  col81 varchar(50),
  col82 varchar(50),
  col83 varchar(50),
  col84 varchar(50),
  col85 varchar(50),
  col86 varchar(50),
  col87 varchar(50),
  col88 varchar(50),
  col89 varchar(50),
  col90 varchar(50),
  col91 varchar(50),
  col92 varchar(50),
  col93 varchar(50),
  col94 varchar(50),
  col95 varchar(50),
  col96 varchar(50),
  col97 varchar(50),
  col98 varchar(50),
  col99 varchar(50),
  col100 varchar(50),
  col101 varchar(50),
  col102 varchar(50),
  col103 varchar(50),
  col104 varchar(50),
  col105 varchar(50),
  col106 varchar(50),
  col107 varchar(50),
  col108 varchar(50),
  col109 varchar(50),
  col110 varchar(50),
  col111 varchar(50),
  col112 varchar(50),
  col113 varchar(50),
  col114 varchar(50),
  col115 varchar(50),
  col116 varchar(50),
  col117 varchar(50),
  col118 varchar(50),
  col119 varchar(50),
  col120 varchar(50),
  col121 varchar(50),
  col122 varchar(50),
  col123 varchar(50),
  col124 varchar(50),
  col125 varchar(50),
  col126 varchar(50),
  col127 varchar(50),
  col128 varchar(50),
  col129 varchar(50),
  col130 varchar(50),
  col131 varchar(50),
  col132 varchar(50),
  col133 varchar(50),
  col134 varchar(50),
  col135 varchar(50),
  col136 varchar(50),
  col137 varchar(50),
  col138 varchar(50),
  col139 varchar(50),
  col140 varchar(50),
  col141 varchar(50),
  col142 varchar(50),
  col143 varchar(50),
  col144 varchar(50),
  col145 varchar(50),
  col146 varchar(50),
  col147 varchar(50),
  col148 varchar(50),
  col149 varchar(50),
  col150 varchar(50),
  col151 varchar(50),
  col152 varchar(50),
  col153 varchar(50),
  col154 varchar(50),
  col155 varchar(50),
  col156 varchar(50),
  col157 varchar(50),
  col158 varchar(50),
  col159 varchar(50),
  col160 varchar(50),
  col161 varchar(50),
  col162 varchar(50),
  col163 varchar(50),
  col164 varchar(50),
  col165 varchar(50),
  col166 varchar(50),
  col167 varchar(50),
  col168 varchar(50),
  col169 varchar(50),
  col170 varchar(50),
  col171 varchar(50),
  col172 varchar(50),
  col173 varchar(50),
  col174 varchar(50),
  col175 varchar(50),
  col176 varchar(50),
  col177 varchar(50),
  col178 varchar(50),
  col179 varchar(50),
  col180 varchar(50),
  col181 varchar(50),
  col182 varchar(50),
  col183 varchar(50),
  col184 varchar(50),
  col185 varchar(50),
  col186 varchar(50),
  col187 varchar(50),
  col188 varchar(50),
  col189 varchar(50),
  col190 varchar(50),
  col191 varchar(50),
  col192 varchar(50),
  col193 varchar(50),
  col194 varchar(50),
  col195 varchar(50),
  col196 varchar(50),
  col197 varchar(50),
  col198 varchar(50),
  col199 varchar(50),
  col200 varchar(50),
  row_number int
);
GO

CREATE TABLE stage_columns (
  column_number smallint,
  column_heading varchar(100),
  target_column varchar(50)
);
GO

CREATE TABLE stage_values (
  target_column varchar(50),
  value varchar(100),
  num_occurrences int,
  dataset_value_id smallint
);
GO

CREATE TABLE dataset_columns (
  target_column varchar(50) NOT NULL PRIMARY KEY,
  database_column varchar(50),
  database_table varchar(50),
  database_num smallint,
  target_type varchar(10),
  source varchar(20),
  max_length smallint,
  min_string_length smallint,
  max_string_length smallint,
  int_bytes smallint,
  min_val int,
  max_val int,
  is_required char(1),
  expect_leading_0 char(1),
  paired_null_check varchar(50),
  warn_on_decimals char(1),
  set_nulls_to_zero char(1),
  sort_order smallint
);
GO

CREATE TABLE dataset_values (
  id smallint,
  target_column varchar(50),
  description varchar(100)
);
GO

CREATE TABLE automatch_columns (
  column_heading varchar(100),
  target_column varchar(50)
);
GO

CREATE TABLE dataset_column_errors (
  target_column varchar(50),
  pass smallint,
  severity smallint,
  num_rows int,
  message varchar(200)
);
GO

CREATE TABLE dataset_column_statistics (
  target_column varchar(50),
  pass smallint,
  null_rows int,
  percent_null float,
  min_val int,
  max_val int,
  total_bad_rows int
);
GO

CREATE TABLE discharge_main (
  row_number int NOT NULL PRIMARY KEY,
  key_id varchar(50),
  hospid varchar(12),
  hospstco int,
  pstco int,
  age smallint,
  ageday smallint,
  age_cat tinyint,
  agedaycat smallint,
  pagecat smallint,
  bwhtcat smallint,
  brthwgt int,
  sex smallint,
  sex_text varchar(50),
  race smallint,
  race_text varchar(50),
  payer smallint,
  payer_text varchar(50),
  atype smallint,
  asource smallint,
  point_of_origin smallint,
  disp smallint,
  los int,
  year smallint,
  dqtr smallint,
  drg smallint,
  drgver smallint,
  ms_drg smallint,
  mdrg smallint,
  mdc smallint,
  icdver smallint,
  apr_drg smallint,
  severity smallint,
  riskmort smallint,
  xriskmort smallint,
  no_poa bit,
  comorb_flag1 int,
  comorb_flag2 int,
  comorb_flag3 int,
  area_key_id int,
  provider_key_id int,
  hpd1 smallint,
  hpd6 smallint,
  hpd10 smallint,
  pdi1_risk_cat smallint,
  pdi2_risk_cat smallint,
  pdi8_risk_cat smallint,
  pdi10_risk_cat smallint,
  pdi11_risk_cat smallint,
  pdi12_risk_cat smallint,
  premature_mdx4d smallint,
  rachs_multiple smallint,
  strcabn smallint,
  IQI1 bit,
  IQI1_pal bit,
  IQI2 bit,
  IQI2_pal bit,
  PSI1 bit,
  PSI1_pal bit,
  PSI2 bit,
  PSI2_pal bit,
  PDI1 bit,
  PDI1_pal bit,
  PDI2 bit,
  PDI2_pal bit,
  PDI5 bit,
  PDI5_pal bit,
  PDI6 bit,
  PDI6_pal bit,
  PDI8 bit,
  PDI8_pal bit,
  PDI9 bit,
  PDI9_pal bit,
  PDI10 bit,
  PDI10_pal bit,
  PDI11 bit,
  PDI11_pal bit,
  PDI12 bit,
  PDI12_pal bit,
  PQI1 bit,
  PQI1_pal bit,
  PQI2 bit,
  PQI2_pal bit
);
GO
CREATE INDEX ix_discharge_main_hospid ON discharge_main (hospid);
GO

CREATE TABLE discharge_diagnoses (
  row_number int NOT NULL,
  num smallint,
  code varchar(10),
  poa varchar(2),
  poa_original varchar(10)
);
GO
CREATE INDEX ix_discharge_diagnoses_row ON discharge_diagnoses (row_number);
GO

CREATE TABLE discharge_procedures (
  row_number int NOT NULL,
  num smallint,
  code varchar(10),
  prday smallint
);
GO
CREATE INDEX ix_discharge_procedures_row ON discharge_procedures (row_number);
GO

CREATE TABLE discharge_patient_id (
  row_number int NOT NULL,
  patient_id varchar(50),
  birth_date datetime,
  admit_date datetime,
  discharge_date datetime
);
GO

CREATE TABLE discharge_expected (
  row_number int,
  indicator_id tinyint,
  wtd_num float,
  rate real,
  weight float,
  wtd_num_wopoa float,
  rate_wopoa float,
  weight_wopoa float
);
GO

CREATE TABLE discharge_matching_sets (
  row_number int,
  set_name varchar(30),
  is_primary char(1),
  poa varchar(2)
);
GO

CREATE TABLE ahrqqi_codes_temp (
  FMTName varchar(50),
  Type varchar(10),
  FmtValStart varchar(50),
  FmtValEnd varchar(50),
  FmtResult varchar(100),
  FmtValueDesc varchar(255),
  FMTType varchar(10),
  FMTEffective varchar(20),
  FMTEnd varchar(20),
  Module varchar(10)
);
GO

CREATE TABLE icd10cm_codes (
  code varchar(10),
  set_name varchar(50),
  module varchar(10),
  description varchar(255)
);
GO
CREATE INDEX ix_icd10cm_codes_code ON icd10cm_codes (code);
GO

CREATE TABLE lookup_setname_description (
  set_name varchar(50),
  description varchar(255)
);
GO

CREATE TABLE sum_provider_keys (
  id int NOT NULL PRIMARY KEY,
  hospid varchar(12),
  year smallint,
  dqtr smallint,
  age_cat tinyint,
  sex smallint,
  race smallint,
  race_text varchar(50),
  payer smallint,
  pstco int,
  num_rows int
);
GO

CREATE TABLE sum_area_keys (
  id int NOT NULL PRIMARY KEY,
  pstco int,
  age_cat tinyint,
  sex smallint,
  race smallint,
  race_text varchar(50),
  year smallint,
  dqtr smallint,
  num_rows int
);
GO

CREATE TABLE sum_provider_numerator (
  stratifier_key_id int,
  indicator_id tinyint,
  numerator int,
  denominator int,
  expected_numerator float,
  expected_dse float,
  risk_cat smallint
);
GO

CREATE TABLE sum_provider_w_denominator (
  stratifier_key_id int,
  indicator_id tinyint,
  numerator int,
  denominator int,
  expected_numerator float,
  expected_dse float,
  risk_cat smallint
);
GO

CREATE TABLE sum_area_numerator (
  stratifier_key_id int,
  indicator_id tinyint,
  numerator int,
  denominator int,
  expected_numerator float,
  expected_dse float,
  risk_cat smallint
);
GO

CREATE TABLE sum_area_w_denominator (
  stratifier_key_id int,
  indicator_id tinyint,
  numerator int,
  denominator int,
  expected_numerator float,
  expected_dse float,
  risk_cat smallint
);
GO

CREATE TABLE sum_area_w_denominator_ses (
  stratifier_key_id int,
  indicator_id tinyint,
  numerator int,
  denominator int,
  expected_numerator float,
  expected_dse float,
  risk_cat smallint
);
GO

CREATE TABLE sum_discharge_temp (
  row_number int,
  indicator_id tinyint,
  numerator int,
  denominator int,
  expected_numerator float,
  expected_dse float
);
GO

CREATE TABLE sum_discharge_temp_2 (
  row_number int,
  indicator_id tinyint,
  numerator int,
  denominator int,
  expected_numerator float,
  expected_dse float
);
GO

CREATE TABLE modules (
  module varchar(3) NOT NULL PRIMARY KEY,
  name varchar(100)
);
GO

CREATE TABLE indicators (
  id tinyint NOT NULL PRIMARY KEY,
  module varchar(3),
  indicator_number smallint,
  name varchar(200),
  description varchar(500),
  target varchar(10),
  denominator_target varchar(10),
  colname varchar(30),
  summary_table varchar(50),
  summarize_num char(1),
  summarize_den char(1),
  risk_adjust_discharge char(1),
  risk_adjust_pop char(1),
  risk_adj_method varchar(10),
  has_rates char(1),
  is_composite char(1),
  is_selected char(1),
  is_visible char(1),
  age_min smallint,
  age_max smallint,
  female_only char(1),
  parent_indicator smallint,
  total_numerator int,
  total_denominator int,
  ind_type varchar(20),
  desire varchar(10),
  scale_to_per int,
  web_benchmark float,
  web_volume_min int,
  web_volume_max int
);
GO

CREATE TABLE indicator_rules (
  id smallint NOT NULL PRIMARY KEY,
  task varchar(50),
  clause_type varchar(30),
  pal_code varchar(20),
  diag_set_1 varchar(30),
  exclusion_number tinyint,
  comorbidity_bit varchar(30),
  bool_var varchar(30)
);
GO

CREATE TABLE indicator_sql (
  id smallint NOT NULL PRIMARY KEY,
  module varchar(3),
  indicator_number smallint,
  sql varchar(max),
  rule_id smallint,
  sort_order int
);
GO

CREATE TABLE indicator_rates (
  indicator_id tinyint,
  module varchar(3),
  indicator_number smallint,
  has_poa char(1),
  has_povcat char(1),
  pop_rate float,
  signal float,
  pop_rate_wopoa float,
  signal_wopoa float,
  intercept_term float,
  intercept_term_wopoa float
);
GO

CREATE TABLE indicator_constants (
  module varchar(3),
  indicator_number smallint,
  pop_rate float,
  signal float,
  noise float
);
GO

CREATE TABLE comorbidities (
  id smallint NOT NULL PRIMARY KEY,
  name varchar(50),
  discharge_var varchar(20),
  mask int,
  visible char(1)
);
GO

CREATE TABLE ra_parameters (
  has_poa char(1)
);
GO

CREATE TABLE ra_base (
  indicator_id tinyint,
  module varchar(3),
  indicator_number smallint,
  has_poa char(1),
  age_cat tinyint,
  sex_cat smallint,
  total_coef float
);
GO

CREATE TABLE ra_area_povcat (
  indicator_id tinyint,
  has_poa char(1),
  age_cat tinyint,
  sex_cat smallint,
  pov_cat smallint,
  total_coef float
);
GO

CREATE TABLE ra_ped_base (
  indicator_id tinyint,
  has_poa char(1),
  birthweight_cat smallint,
  ageday_cat smallint,
  ped_age_cat smallint,
  sex_cat smallint,
  total_coef float
);
GO

CREATE TABLE ra_aprdrg (
  indicator_id tinyint,
  has_poa char(1),
  aprdrg_cond smallint,
  risk_adj_column varchar(3),
  rom_soi_cond smallint,
  coef float
);
GO

CREATE TABLE ra_risk_category (
  indicator_id tinyint,
  has_poa char(1),
  discharge_var varchar(50),
  discharge_value smallint,
  coef float
);
GO

CREATE TABLE ra_collapsed_categories (
  old_field varchar(50),
  old_id smallint,
  new_field varchar(50),
  new_id smallint
);
GO

CREATE TABLE ra_drg (
  indicator_id tinyint,
  has_poa char(1),
  drg smallint,
  coef float,
  coef_reason varchar(50)
);
GO

CREATE TABLE ra_comorbidity (
  indicator_id tinyint,
  has_poa char(1),
  discharge_var varchar(20),
  flag1_bit int,
  flag2_bit int,
  flag3_bit int,
  coef float
);
GO

CREATE TABLE ra_formats (
  module varchar(3),
  indicator_number smallint,
  format varchar(50),
  key_value varchar(50),
  ra_value float
);
GO

CREATE TABLE ra_flags (
  row_number int,
  CHF bit,
  NEURO bit,
  CHRNLUNG bit
);
GO

CREATE TABLE ra_xflags (
  row_number int
);
GO

CREATE TABLE ind_agecat_fraction (
  module varchar(3),
  indicator_number smallint,
  age_cat tinyint,
  pop_fraction float
);
GO

CREATE TABLE report_list (
  id int NOT NULL PRIMARY KEY,
  name varchar(100),
  target varchar(30),
  num_strats smallint,
  strats varchar(300),
  date_generated datetime,
  has_observed_rates char(1),
  has_expected_rates char(1),
  has_risk_adj_rates char(1),
  has_smoothed_rates char(1),
  has_conf_interval char(1),
  has_cell_suppression char(1),
  indicators_as_columns char(1),
  show_indicator_names char(1),
  has_oe_ratio char(1),
  has_pop_rates char(1),
  rates_per int,
  supression_size smallint,
  population_date smallint,
  source_data_filename varchar(200),
  loaded_from varchar(10),
  strat_1_name varchar(100),
  strat_2_name varchar(100),
  strat_3_name varchar(100),
  strat_4_name varchar(100),
  strat_5_name varchar(100),
  strat_6_name varchar(100),
  strat_7_name varchar(100),
  strat_8_name varchar(100),
  strat_9_name varchar(100),
  strat_10_name varchar(100)
);
GO

CREATE TABLE report_data (
  report_id int,
  module varchar(3),
  indicator_number smallint,
  composite_id smallint,
  is_total_row char(1),
  strat1 varchar(100),
  strat2 varchar(100),
  strat3 varchar(100),
  strat4 varchar(100),
  strat5 varchar(100),
  strat6 varchar(100),
  strat7 varchar(100),
  strat8 varchar(100),
  strat9 varchar(100),
  strat10 varchar(100),
  observed_numerator int,
  observed_denominator int,
  expected_numerator float,
  expected_dse float,
  pcount float,
  observed_rate float,
  expected_rate float,
  risk_adjusted_rate float,
  smoothed_rate float,
  oe_ratio float,
  pop_rate float,
  signal float,
  expected_se float,
  observed_se float,
  observed_ci_low float,
  observed_ci_high float,
  risk_adj_ci_low float,
  risk_adj_ci_high float,
  parent_indicator smallint,
  sort_order int
);
GO

CREATE TABLE report_data_area (
  report_id int,
  is_total_row char(1),
  strat1 varchar(100),
  strat2 varchar(100),
  strat3 varchar(100),
  strat4 varchar(100),
  strat5 varchar(100),
  strat6 varchar(100),
  strat7 varchar(100),
  strat8 varchar(100),
  strat9 varchar(100),
  strat10 varchar(100),
  IQI1_observed_numerator int,
  IQI1_observed_denominator int,
  IQI1_observed_rate float,
  IQI1_observed_ci_low float,
  IQI1_observed_ci_high float,
  IQI1_oe_ratio float,
  IQI1_pop_rate float,
  IQI1_expected_rate float,
  IQI1_risk_adjusted_rate float,
  IQI1_smoothed_rate float,
  IQI1_risk_adj_ci_low float,
  IQI1_risk_adj_ci_high float,
  IQI2_observed_numerator int,
  IQI2_observed_denominator int,
  IQI2_observed_rate float,
  IQI2_observed_ci_low float,
  IQI2_observed_ci_high float,
  IQI2_oe_ratio float,
  IQI2_pop_rate float,
  IQI2_expected_rate float,
  IQI2_risk_adjusted_rate float,
  IQI2_smoothed_rate float,
  IQI2_risk_adj_ci_low float,
  IQI2_risk_adj_ci_high float,
  PSI1_observed_numerator int,
  PSI1_observed_denominator int,
  PSI1_observed_rate float,
  PSI1_observed_ci_low float,
  PSI1_observed_ci_high float,
  PSI1_oe_ratio float,
  PSI1_pop_rate float,
  PSI1_expected_rate float,
  PSI1_risk_adjusted_rate float,
  PSI1_smoothed_rate float,
  PSI1_risk_adj_ci_low float,
  PSI1_risk_adj_ci_high float,
  PSI2_observed_numerator int,
  PSI2_observed_denominator int,
  PSI2_observed_rate float,
  PSI2_observed_ci_low float,
  PSI2_observed_ci_high float,
  PSI2_oe_ratio float,
  PSI2_pop_rate float,
  PSI2_expected_rate float,
  PSI2_risk_adjusted_rate float,
  PSI2_smoothed_rate float,
  PSI2_risk_adj_ci_low float,
  PSI2_risk_adj_ci_high float,
  PDI1_observed_numerator int,
  PDI1_observed_denominator int,
  PDI1_observed_rate float,
  PDI1_observed_ci_low float,
  PDI1_observed_ci_high float,
  PDI1_oe_ratio float,
  PDI1_pop_rate float,
  PDI1_expected_rate float,
  PDI1_risk_adjusted_rate float,
  PDI1_smoothed_rate float,
  PDI1_risk_adj_ci_low float,
  PDI1_risk_adj_ci_high float,
  PDI2_observed_numerator int,
  PDI2_observed_denominator int,
  PDI2_observed_rate float,
  PDI2_observed_ci_low float,
  PDI2_observed_ci_high float,
  PDI2_oe_ratio float,
  PDI2_pop_rate float,
  PDI2_expected_rate float,
  PDI2_risk_adjusted_rate float,
  PDI2_smoothed_rate float,
  PDI2_risk_adj_ci_low float,
  PDI2_risk_adj_ci_high float,
  PQI1_observed_numerator int,
  PQI1_observed_denominator int,
  PQI1_observed_rate float,
  PQI1_observed_ci_low float,
  PQI1_observed_ci_high float,
  PQI1_oe_ratio float,
  PQI1_pop_rate float,
  PQI1_expected_rate float,
  PQI1_risk_adjusted_rate float,
  PQI1_smoothed_rate float,
  PQI1_risk_adj_ci_low float,
  PQI1_risk_adj_ci_high float,
  PQI2_observed_numerator int,
  PQI2_observed_denominator int,
  PQI2_observed_rate float,
  PQI2_observed_ci_low float,
  PQI2_observed_ci_high float,
  PQI2_oe_ratio float,
  PQI2_pop_rate float,
  PQI2_expected_rate float,
  PQI2_risk_adjusted_rate float,
  PQI2_smoothed_rate float,
  PQI2_risk_adj_ci_low float,
  PQI2_risk_adj_ci_high float
);
GO

CREATE TABLE report_data_provider (
  report_id int,
  is_total_row char(1),
  strat1 varchar(100),
  strat2 varchar(100),
  strat3 varchar(100),
  strat4 varchar(100),
  strat5 varchar(100),
  strat6 varchar(100),
  strat7 varchar(100),
  strat8 varchar(100),
  strat9 varchar(100),
  strat10 varchar(100),
  IQI1_observed_numerator int,
  IQI1_observed_denominator int,
  IQI1_observed_rate float,
  IQI1_observed_ci_low float,
  IQI1_observed_ci_high float,
  IQI1_oe_ratio float,
  IQI1_pop_rate float,
  IQI1_expected_rate float,
  IQI1_risk_adjusted_rate float,
  IQI1_smoothed_rate float,
  IQI1_risk_adj_ci_low float,
  IQI1_risk_adj_ci_high float,
  IQI2_observed_numerator int,
  IQI2_observed_denominator int,
  IQI2_observed_rate float,
  IQI2_observed_ci_low float,
  IQI2_observed_ci_high float,
  IQI2_oe_ratio float,
  IQI2_pop_rate float,
  IQI2_expected_rate float,
  IQI2_risk_adjusted_rate float,
  IQI2_smoothed_rate float,
  IQI2_risk_adj_ci_low float,
  IQI2_risk_adj_ci_high float,
  PSI1_observed_numerator int,
  PSI1_observed_denominator int,
  PSI1_observed_rate float,
  PSI1_observed_ci_low float,
  PSI1_observed_ci_high float,
  PSI1_oe_ratio float,
  PSI1_pop_rate float,
  PSI1_expected_rate float,
  PSI1_risk_adjusted_rate float,
  PSI1_smoothed_rate float,
  PSI1_risk_adj_ci_low float,
  PSI1_risk_adj_ci_high float,
  PSI2_observed_numerator int,
  PSI2_observed_denominator int,
  PSI2_observed_rate float,
  PSI2_observed_ci_low float,
  PSI2_observed_ci_high float,
  PSI2_oe_ratio float,
  PSI2_pop_rate float,
  PSI2_expected_rate float,
  PSI2_risk_adjusted_rate float,
  PSI2_smoothed_rate float,
  PSI2_risk_adj_ci_low float,
  PSI2_risk_adj_ci_high float,
  PDI1_observed_numerator int,
  PDI1_observed_denominator int,
  PDI1_observed_rate float,
  PDI1_observed_ci_low float,
  PDI1_observed_ci_high float,
  PDI1_oe_ratio float,
  PDI1_pop_rate float,
  PDI1_expected_rate float,
  PDI1_risk_adjusted_rate float,
  PDI1_smoothed_rate float,
  PDI1_risk_adj_ci_low float,
  PDI1_risk_adj_ci_high float,
  PDI2_observed_numerator int,
  PDI2_observed_denominator int,
  PDI2_observed_rate float,
  PDI2_observed_ci_low float,
  PDI2_observed_ci_high float,
  PDI2_oe_ratio float,
  PDI2_pop_rate float,
  PDI2_expected_rate float,
  PDI2_risk_adjusted_rate float,
  PDI2_smoothed_rate float,
  PDI2_risk_adj_ci_low float,
  PDI2_risk_adj_ci_high float,
  PQI1_observed_numerator int,
  PQI1_observed_denominator int,
  PQI1_observed_rate float,
  PQI1_observed_ci_low float,
  PQI1_observed_ci_high float,
  PQI1_oe_ratio float,
  PQI1_pop_rate float,
  PQI1_expected_rate float,
  PQI1_risk_adjusted_rate float,
  PQI1_smoothed_rate float,
  PQI1_risk_adj_ci_low float,
  PQI1_risk_adj_ci_high float,
  PQI2_observed_numerator int,
  PQI2_observed_denominator int,
  PQI2_observed_rate float,
  PQI2_observed_ci_low float,
  PQI2_observed_ci_high float,
  PQI2_oe_ratio float,
  PQI2_pop_rate float,
  PQI2_expected_rate float,
  PQI2_risk_adjusted_rate float,
  PQI2_smoothed_rate float,
  PQI2_risk_adj_ci_low float,
  PQI2_risk_adj_ci_high float,
  Composite1 float,
  Composite2 float,
  Composite3 float,
  Composite4 float
);
GO

CREATE TABLE area_report_control (
  stco int,
  fips_state int,
  ma_1999 int,
  ma_2003 int
);
GO

CREATE TABLE area_county_counts (
  stco int,
  min_age_cat tinyint,
  max_age_cat tinyint,
  num_discharges int,
  unused_reason varchar(50)
);
GO

CREATE TABLE area_population (
  fips_stco int,
  sex_cat smallint,
  age_cat tinyint,
  race_cat smallint,
  pop_1995 int,
  pop_1996 int,
  pop_1997 int,
  pop_1998 int,
  pop_1999 int,
  pop_2000 int,
  pop_2001 int,
  pop_2002 int,
  pop_2003 int,
  pop_2004 int,
  pop_2005 int,
  pop_2006 int,
  pop_2007 int,
  pop_2008 int,
  pop_2009 int,
  pop_2010 int,
  pop_2011 int,
  pop_2012 int,
  pop_2013 int,
  pop_2014 int,
  pop_2015 int,
  pop_2016 int,
  pop_2017 int
);
GO

CREATE TABLE area_stratified_populations (
  report_id int,
  strat1 varchar(100),
  strat2 varchar(100),
  strat3 varchar(100),
  strat4 varchar(100),
  strat5 varchar(100),
  strat6 varchar(100),
  strat7 varchar(100),
  strat8 varchar(100),
  strat9 varchar(100),
  strat10 varchar(100),
  population float,
  expected_numerator float,
  expected_dse float,
  pcount float
);
GO

CREATE TABLE area_stratified_discharges (
  report_id int,
  strat1 varchar(100),
  strat2 varchar(100),
  strat3 varchar(100),
  strat4 varchar(100),
  strat5 varchar(100),
  strat6 varchar(100),
  strat7 varchar(100),
  strat8 varchar(100),
  strat9 varchar(100),
  strat10 varchar(100),
  observed_numerator float,
  observed_denominator float,
  expected_numerator float,
  expected_dse float
);
GO

CREATE TABLE composites (
  id smallint NOT NULL PRIMARY KEY,
  module varchar(3),
  name varchar(100),
  short_name varchar(30),
  is_selected char(1),
  is_selected_2 char(1)
);
GO

CREATE TABLE composite_indicators (
  composite_id smallint,
  module varchar(3),
  indicator_number smallint,
  weight float,
  weight_wopoa float,
  weight_default float,
  weight_wopoa_default float
);
GO

CREATE TABLE lookup_signal_array (
  composite_id smallint,
  UsePOA int,
  row int,
  column_1 float,
  column_2 float,
  column_3 float,
  column_4 float,
  column_5 float
);
GO

CREATE TABLE lookup_hospital (
  hospid varchar(12),
  hospstco int,
  name varchar(50),
  num_discharges int,
  is_selected char(1),
  user_edited char(1)
);
GO

CREATE TABLE web_report (
  hospid varchar(12),
  module varchar(3),
  indicator_number smallint,
  risk_adjusted_rate real,
  observed_numerator int,
  hospital_rating varchar(20),
  sort_order int
);
GO

CREATE TABLE lookup_county (
  fips_stco int NOT NULL PRIMARY KEY,
  county_desc varchar(100),
  state_long_desc varchar(50),
  pov_cat smallint,
  fips_state int,
  ma_1999 int,
  ma_2003 int
);
GO

CREATE TABLE lookup_year_quarter (
  year smallint,
  dqtr tinyint,
  num_rows int,
  is_selected_provider char(1),
  is_selected_area char(1),
  census_pop_year smallint,
  population_multiplier float
);
GO

CREATE TABLE lookup_area_year (
  year smallint NOT NULL PRIMARY KEY
);
GO

CREATE TABLE lookup_quarter (
  id tinyint NOT NULL PRIMARY KEY,
  name varchar(20)
);
GO

CREATE TABLE lookup_age (
  age smallint NOT NULL PRIMARY KEY,
  age_cat_id tinyint
);
GO

CREATE TABLE lookup_age_cat (
  id tinyint NOT NULL PRIMARY KEY,
  name varchar(30),
  rangemin smallint,
  rangemax smallint
);
GO

CREATE TABLE lookup_sex_cat (
  id smallint NOT NULL PRIMARY KEY,
  name varchar(20)
);
GO

CREATE TABLE lookup_race_cat (
  id smallint NOT NULL PRIMARY KEY,
  name varchar(50)
);
GO

CREATE TABLE area_population_temp (
  discharge_year smallint NOT NULL,
  pop_year smallint NOT NULL,
  pop int,
  stco int NOT NULL,
  age_cat tinyint NOT NULL,
  sex smallint NOT NULL,
  race smallint NOT NULL,
  pcount float,
  expected_rate float,
  expected_dse float,
  CONSTRAINT PK_area_population_temp PRIMARY KEY (age_cat, sex, stco, race, discharge_year, pop_year)
);
GO

CREATE TABLE lookup_drg (
  mdc smallint,
  drg smallint
);
GO

CREATE TABLE lookup_msdrg (
  mdc smallint,
  ms_drg smallint,
  mdrg smallint,
  drg smallint
);
GO

CREATE TABLE lookup_mdc (
  mdc smallint NOT NULL PRIMARY KEY,
  name varchar(100)
);
GO

CREATE TABLE stratifiers (
  id smallint NOT NULL PRIMARY KEY,
  name varchar(50),
  column_name varchar(50),
  text_column_name varchar(50),
  lookup_table varchar(50),
  strat_desc varchar(50),
  geo_id varchar(30),
  geo_name varchar(30),
  geo_digits int,
  disallow_ra_rate char(1)
);
GO

CREATE TABLE stratifier_groups (
  group_number smallint,
  group_target varchar(10),
  sort_order smallint,
  strat_id smallint
);
GO

CREATE TABLE sample_indicators (
  module varchar(3),
  indicator_number smallint,
  sample_type varchar(20),
  sampling_probability float,
  sample_id_prefix varchar(10)
);
GO

CREATE TABLE sample_discharges (
  row_number int,
  module varchar(3),
  indicator_number smallint,
  sample_type varchar(20),
  sample_id varchar(20)
);
GO
