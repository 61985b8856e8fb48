-- Module metadata: one row per module of the program. Run at every start: a module is added only
-- while missing.
INSERT INTO ModuleMetaInfo (ModuleCode)
SELECT m.ModuleCode
FROM (SELECT 'Customer' AS ModuleCode UNION ALL SELECT 'Market' UNION ALL SELECT 'Product'
      UNION ALL SELECT 'Services' UNION ALL SELECT 'FinancialAffairs' UNION ALL SELECT 'HR'
      UNION ALL SELECT 'Office' UNION ALL SELECT 'Knowledge' UNION ALL SELECT 'Tools'
      UNION ALL SELECT 'Settings' UNION ALL SELECT 'Mobile') m
WHERE NOT EXISTS (SELECT 1 FROM ModuleMetaInfo i WHERE i.ModuleCode = m.ModuleCode);
