CREATE TABLE Posts (
    Post_Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Post_Text TEXT NOT NULL DEFAULT '',
    Post_Group TEXT NOT NULL DEFAULT ''
);
CREATE TABLE Settings (
    SettingName TEXT PRIMARY KEY,
    SettingValue TEXT NOT NULL
);
INSERT INTO Settings (SettingName, SettingValue) VALUES ('group_1', 'Group 1');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('group_2', 'Group 2');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('group_3', 'Group 3');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('group_4', 'Group 4');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('ReloadInterval', '30');
INSERT INTO Settings (SettingName, SettingValue) VALUES ('AutoDisplay', '1');
