-- Seed data, part 3: the system administrator "admin" (password "admin", to be changed), an inner
-- user holding the administrator role, as Install/Create makes it. The password is stored as
-- CommonMethod.CombinePassword makes it: MD5 (upper-case hex) of the salt, the user name and the
-- password. Added only while missing; the user's role list (User.Roles, table RoleUser) then holds
-- the role.
INSERT INTO `User` (UserName, FullName, Password, Email, IsAvailable, IsInnerUser, IsTryAccount, IsJoin, Sort, ClientModel, Role, MasterRole, AddTime, InRecycleBin)
SELECT 'admin', 'admin', UPPER(MD5(CONCAT('SALT_PLACEHOLDER', 'admin', 'admin'))), '', 1, 1, 0, 1, 0, 0, r.Id, r.Id, NOW(), 0
FROM Role r
WHERE r.Name = '系统管理员' AND r.IsInnerRole = 1
  AND NOT EXISTS (SELECT 1 FROM `User` WHERE UserName = 'admin')
ORDER BY r.Id
LIMIT 1;
INSERT INTO RoleUser (UserId, RoleId)
SELECT u.Id, u.Role FROM `User` u
WHERE u.UserName = 'admin'
  AND NOT EXISTS (SELECT 1 FROM RoleUser ru WHERE ru.UserId = u.Id AND ru.RoleId = u.Role);
-- The administrator's department (User.Group, and the catalogue's User.Depart): the code reads the
-- member's department without a check (ProductController.WarningsAndTransfers and .ProductMaintenance), so the administrator is given
-- one while he has none; as Settings/AddGroup makes a top department, its path is its name and its
-- parents are itself.
INSERT INTO `Group` (Name, Path, Level, AutoFlag, AddTime, InRecycleBin)
SELECT '系统管理员', '系统管理员', 0, 0, NOW(), 0 FROM DUAL
WHERE EXISTS (SELECT 1 FROM `User` WHERE UserName = 'admin' AND `Group` IS NULL);
UPDATE `User` SET `Group` = (SELECT MAX(g.Id) FROM `Group` g WHERE g.Name = '系统管理员')
WHERE UserName = 'admin' AND `Group` IS NULL;
INSERT INTO GroupParents (group_key, id)
SELECT g.Id, g.Id FROM `Group` g JOIN `User` u ON u.`Group` = g.Id
WHERE u.UserName = 'admin' AND g.ParentId IS NULL AND g.Path = g.Name
  AND NOT EXISTS (SELECT 1 FROM GroupParents p WHERE p.group_key = g.Id);
INSERT INTO Department (Type, AddTime, InRecycleBin)
SELECT 0, NOW(), 0 FROM DUAL
WHERE EXISTS (SELECT 1 FROM `User` WHERE UserName = 'admin' AND Depart IS NULL);
UPDATE `User` SET Depart = (SELECT MAX(d.Id) FROM Department d WHERE d.Type = 0)
WHERE UserName = 'admin' AND Depart IS NULL;
