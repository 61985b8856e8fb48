-- Seed data, part 2: the system administrator role (an inner role: its holders are super
-- administrators), as Install/Create makes it. Added only while missing.
INSERT INTO Role (Name, Description, IsAvailable, IsInnerRole, AddTime, InRecycleBin)
SELECT '系统管理员', '系统管理员角色', 1, 1, NOW(), 0 FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM Role WHERE Name = '系统管理员' AND IsInnerRole = 1);
