* IQI control program, generated #timestamp#;
%LET PATHNAME = #targetLocation#;
%LET INFILE = #dischargeFolder#\#dischargeName#;
%LET YEAR = #year#;
%LET PRINT = #printrecord#;
TITLE "#IQItitle#";
