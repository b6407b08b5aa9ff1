-- Seed data: one role holding every function, user admin with the code's default password 123456.
INSERT INTO sys_Options (OptionName, OptionValue) VALUES ('DefaultPage_Title', 'TORNEBEX 管理平台');
INSERT INTO sys_Themes (Id, Theme, href, OrderSame) VALUES (1, 'default', 'themes/default/easyui.css', 1), (2, 'gray', 'themes/gray/easyui.css', 2);

INSERT INTO sys_Function (FunId, pId, FunName, FunType, URL, Icon, OrderSame, FunTable, GridType, FunItem, handler, RightNum) VALUES
('010', '', '基础数据', 'Module', '', 'icon-sys', 1, NULL, NULL, NULL, NULL, 0),
('010010', '010', '建筑基本信息', 'Form', 'Base/WebDataGridBase.aspx?FunId=010010&CollectId=T_BD_BuildBaseInfo', 'icon-nav', 1, 'T_BD_BuildBaseInfo', 10, NULL, NULL, 0),
('900', '', '系统管理', 'Module', '', 'icon-sys', 9, NULL, NULL, NULL, NULL, 0),
('900010', '900', '用户管理', 'Form', 'Base/WebDataGridBase.aspx?FunId=900010&CollectId=user_Main', 'icon-nav', 1, 'user_Main', 10, NULL, NULL, 0),
('900020', '900', '角色管理', 'Form', 'Base/WebDataGridBase.aspx?FunId=900020&CollectId=user_Role', 'icon-nav', 2, 'user_Role', 10, NULL, NULL, 0),
('900030', '900', '组织机构', 'Form', 'WebUser/OrgManage.aspx', 'icon-nav', 3, 'T_Org', 10, NULL, NULL, 0),
('900100', '900', '修改密码', 'Form', 'WebUser/WebUpdatePwd.aspx', 'icon-nav', 4, NULL, NULL, NULL, NULL, 0),
('900600', '900', '操作日志', 'Form', 'SysLog/OperationLog.aspx', 'icon-nav', 5, NULL, NULL, NULL, NULL, 0),
('900010070', '900010', '密码初始化', 'Button', '', 'icon-reload', 70, NULL, NULL, 'btnIniPwd', 'inipwd', 0);
-- Toolbar buttons of each grid: append 1, edit (update) 4, remove 2, reorder 8.
INSERT INTO sys_Function (FunId, pId, FunName, FunType, URL, Icon, OrderSame, FunItem, handler, RightNum)
SELECT CONCAT(f.FunId, b.sub), f.FunId, b.FunName, 'Button', '', b.Icon, b.OrderSame, b.FunItem, b.handler, b.RightNum
FROM sys_Function f CROSS JOIN (
  SELECT '010' sub, '新增' FunName, 'icon-add' Icon, 10 OrderSame, 'btnAppend' FunItem, 'append' handler, 1 RightNum
  UNION ALL SELECT '020', '修改', 'icon-edit', 20, 'btnEdit', 'edit', 4
  UNION ALL SELECT '030', '删除', 'icon-remove', 30, 'btnRemove', 'remove', 2
  UNION ALL SELECT '040', '上移', 'icon-up', 40, 'btnUp', 'moveUp', 8
  UNION ALL SELECT '050', '下移', 'icon-down', 50, 'btnDown', 'moveDown', 0) b
WHERE f.FunId IN ('010010', '900010', '900020', '900030');

SET SESSION group_concat_max_len = 10000;
INSERT INTO user_Role (Id, OrderId, RoleName, RoleFunc) SELECT 1, 1, '系统管理员', CONCAT(',', GROUP_CONCAT(FunId ORDER BY FunId), ',') FROM sys_Function;
INSERT INTO user_Main (Id, OrderId, UserId, UserName, RoleId, pwd, ThemeId) VALUES
(1, 1, 'admin', '管理员', 1, UPPER(SHA1(UNHEX(SHA1(CONCAT('123456', 'PASSWORD_SALT_PLACEHOLDER'))))), 1);

INSERT INTO sys_Collect (CollectId, Description, MainTable, groupType, OrderSame, CollectType) VALUES
('T_BD_BuildBaseInfo', '建筑基本信息', 1, 'T_BD', 1, 'table'),
('user_Main', '用户', 1, 'user', 2, 'table'),
('user_Role', '角色', 1, 'role', 3, 'table'),
('T_Org', '组织机构', 1, 'org', 4, 'table');
INSERT INTO sys_Item (CollectId, FieldName, Description, FieldType, FieldLen, FieldDec, CodeId, CodeMulti, Required, Modify, DataGridEdit, OrderSame) VALUES
('T_BD_BuildBaseInfo', 'F_BuildName', '建筑名称', 'VARCHAR', 100, 0, '', 0, 1, 1, 1, 1),
('T_BD_BuildBaseInfo', 'F_BuildType', '建筑类型', 'VARCHAR', 20, 0, 'JZLX', 0, 0, 1, 0, 2),
('T_BD_BuildBaseInfo', 'F_Floors', '楼层数', 'INT', 4, 0, '', 0, 0, 1, 1, 3),
('T_BD_BuildBaseInfo', 'F_Area', '建筑面积', 'NUMERIC', 12, 2, '', 0, 0, 1, 1, 4),
('user_Main', 'UserId', '登录名', 'VARCHAR', 50, 0, '', 0, 1, 0, 0, 1),
('user_Main', 'UserName', '用户名', 'VARCHAR', 50, 0, '', 0, 1, 1, 0, 2),
('user_Main', 'RoleId', '角色', 'INT', 10, 0, 'YHJS', 0, 1, 1, 0, 3),
('user_Role', 'RoleName', '角色名称', 'VARCHAR', 50, 0, '', 0, 1, 1, 0, 1),
('user_Role', 'RoleFunc', '功能权限', 'VARCHAR', 4000, 0, 'SYS_FUNCTION', 1, 0, 1, 0, 2),
('T_Org', 'F_OrgName', '机构名称', 'VARCHAR', 100, 0, '', 0, 1, 1, 0, 1),
('T_Org', 'F_OrgCode', '机构编码', 'VARCHAR', 20, 0, '', 0, 0, 1, 0, 2);

-- admin's own grid settings (order, visibility), one row for each field.
INSERT INTO user_Item (parentId, CollectId, FieldName, OrderSame, DataGridVisible) SELECT 1, CollectId, FieldName, OrderSame, DataGridVisible FROM sys_Item;

INSERT INTO sys_CodeItem (CodeId, Code, pCode, Description, SearchCode, OrderSame) VALUES
('JZLX', '01', '', '公共建筑', 'GGJZ', 1),
('JZLX', '0101', '01', '办公建筑', 'BGJZ', 2),
('JZLX', '0102', '01', '商场建筑', 'SCJZ', 3),
('JZLX', '02', '', '居住建筑', 'JZJZ', 4);

INSERT INTO T_BD_BuildBaseInfo (OrderId, F_BuildName, F_BuildType, F_Floors, F_Area) VALUES
(1, '综合办公楼', '0101', 12, 15800.50), (2, '商业中心', '0102', 5, 32000.00), (3, '职工宿舍', '02', 6, 7200.00);
INSERT INTO T_Org (OrderId, F_OrgName, F_OrgCode) VALUES (1, '总公司', '01'), (2, '技术部', '0101');
INSERT INTO T_Expert_Main (Id, OrderId, F_Name) VALUES (1, 1, '专家一');
