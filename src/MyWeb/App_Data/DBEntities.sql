CREATE TABLE [dbo].[Users] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [username] nvarchar(100) NULL,
    [Password] nvarchar(100) NULL,
    [FullName] nvarchar(100) NULL,
    [Email] nvarchar(100) NULL,
    [Blood] nvarchar(10) NULL,
    [Type] nvarchar(20) NULL,
    [Cell] nvarchar(50) NULL
);
CREATE TABLE [dbo].[Events] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [username] nvarchar(100) NULL,
    [Post] nvarchar(max) NULL,
    [date] nvarchar(50) NULL
);
CREATE TABLE [dbo].[Comments] (
    [Id] int IDENTITY(1,1) PRIMARY KEY,
    [UserName] nvarchar(100) NULL,
    [performance] nvarchar(50) NULL,
    [comment1] nvarchar(max) NULL
);
INSERT INTO [dbo].[Users] ([username], [Password], [FullName], [Email], [Blood], [Type], [Cell]) VALUES ('admin', 'admin123', 'Administrator', 'admin@mail.example', 'O+', 'admin', '1');
