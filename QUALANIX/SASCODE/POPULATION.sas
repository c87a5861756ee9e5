* Population file for the area rates;
%LET POPFILE = #popFile#;
