-- Test data beside the seed: user guest (Id 2) whose role holds the building grid with its append button only.
INSERT INTO user_Role (Id, OrderId, RoleName, RoleFunc) VALUES (2, 2, '录入员', ',010,010010,010010010,');
INSERT INTO user_Main (Id, OrderId, UserId, UserName, RoleId, pwd, ThemeId) VALUES
(2, 2, 'guest', '录入员', 2, UPPER(SHA1(UNHEX(SHA1(CONCAT('123456', 'PASSWORD_SALT_PLACEHOLDER'))))), 2);
