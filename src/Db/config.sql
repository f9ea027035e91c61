create table config (c_key nvarchar(50) primary key, c_value nvarchar(255));
create table 配置 ([key] nvarchar(50) primary key, [value] nvarchar(255));
