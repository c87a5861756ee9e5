* PQI09 control program, generated #timestamp#;
%LET PATHNAME = #targetLocation#;
%LET INFILE = #dischargeFolder#\#dischargeName#;
%LET YEAR = #year#;
%LET PRINT = #printrecord#;
TITLE "#PQI09title#";
