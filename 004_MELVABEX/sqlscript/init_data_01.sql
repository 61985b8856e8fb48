-- Seed data, part 1: the dictionary roots whose entries the start's data task caches
-- (BaseController.CrmDataInit: children of 100120 and 100121). Run at every start: each row is
-- added only while missing.
INSERT INTO DictionaryData (Id, DictionaryId, ParentId, Data, Sort, Enable, AddTime, InRecycleBin)
SELECT 100120, 100120, 0, '', 0, 1, NOW(), 0 FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM DictionaryData WHERE Id = 100120);
INSERT INTO DictionaryData (Id, DictionaryId, ParentId, Data, Sort, Enable, AddTime, InRecycleBin)
SELECT 100121, 100121, 0, '', 0, 1, NOW(), 0 FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM DictionaryData WHERE Id = 100121);
