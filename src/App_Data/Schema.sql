-- Schema of the shop / point-of-sale database: its tables and columns,
-- in their shape after the patches of admin/Patch.aspx.cs (a new install starts at settings Version 548).

-- used by: admin/Patch.aspx.cs
CREATE TABLE [dbo].[ApiKeys] (
    [id] int identity(1,1) not null primary key,
    [Token] varchar(100) NOT NULL,
    [Data] varbinary(max) NULL
)
GO

-- used by: admin/Patch.aspx.cs, admin/POS_Delete.aspx.cs
CREATE TABLE [dbo].[CashierCounts] (
    [id] int identity(1,1) not null primary key,
    [idStore] int NULL,
    [Date] datetime NULL,
    [data] varbinary(max) NULL,
    [idPos] int NULL,
    [IsOtherPaymentsReconcile] bit NOT NULL DEFAULT (0),
    [IsCashReconcile] bit NOT NULL DEFAULT (1)
)
GO

-- used by: admin/ImportDatabaseCubeCart.aspx.cs
CREATE TABLE [dbo].[category] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: admin/AjaxComputers.ashx.cs, admin/Security.aspx.cs
CREATE TABLE [dbo].[Computers] (
    [id] int identity(1,1) not null primary key,
    [ComputerName] nvarchar(255) NOT NULL DEFAULT (N''),
    [pos] int NOT NULL DEFAULT (0),
    [Authorized] bit NOT NULL DEFAULT (0),
    [DateLastUpdate] datetime NULL,
    [DateCreated] datetime NULL,
    [lastIp] nvarchar(50) NOT NULL DEFAULT (N'')
)
GO

-- used by: AdminGeneral.aspx.cs, admin/Contest.aspx.cs, admin/ImportDatabaseCubeCart.aspx.cs, admin/Patch.aspx.cs, fr/Password_Change.aspx.cs
CREATE TABLE [dbo].[customer] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL,
    [Newsletter] bit NOT NULL DEFAULT (0),
    [Email] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [contest] bit NOT NULL DEFAULT (0),
    [passwordReset] uniqueidentifier NULL,
    [WishListCode] nvarchar(50) NULL
)
GO

-- used by: admin/ApiListDeletedObject.cs, admin/ApiUndeleteObject.cs
CREATE TABLE [dbo].[deleted] (
    [id] int identity(1,1) not null primary key,
    [idDeleted] int NULL,
    [type] int NULL,
    [data] nvarchar(max) NOT NULL DEFAULT (N''),
    [date] datetime NOT NULL DEFAULT (getdate())
)
GO

-- used by: admin/ApiUndeleteObject.cs
CREATE TABLE [dbo].[Employees] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: admin/ApiUndeleteObject.cs
CREATE TABLE [dbo].[GenericPages] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: admin/GiftCards.aspx.cs, admin/ImportGiftCard.aspx.cs, admin/Patch.aspx.cs, admin/POS_Delete.aspx.cs
CREATE TABLE [dbo].[Gift] (
    [number] nvarchar(50) NOT NULL DEFAULT (N''),
    [amount] decimal(18,4) NOT NULL DEFAULT (0),
    [date] datetime NULL,
    [userid] int NULL,
    [validfrom] datetime NULL,
    [validto] datetime NULL,
    [idPos] int NULL,
    [to] nvarchar(255) NULL,
    [From] nvarchar(255) NULL,
    [Message] nvarchar(2000) NULL
)
GO

-- used by: admin/ImportDatabaseCubeCart.aspx.cs, Pos/Shared/Images.cs and WebSite/ImageUpload.cs (the image sync: DateSync is null until sent)
CREATE TABLE [dbo].[images] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL,
    [md5] varchar(32) NULL,
    [DateSync] datetime NULL
)
GO

-- used by: AdminGeneral.aspx.cs
CREATE TABLE [dbo].[InternetOrder] (
    [id] int identity(1,1) not null primary key,
    [Status] int NOT NULL DEFAULT (0),
    [IdCustomer] int NULL,
    [DateModified] datetime NULL,
    [data] varbinary(max) NULL
)
GO

-- used by: admin/Patch.aspx.cs, Oblelor/MessageEmployee.cs (AdminGeneral.aspx.cs)
CREATE TABLE [dbo].[messages] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: AdminGeneral.aspx.cs, admin/ImportDatabaseCubeCart.aspx.cs, admin/ImportProduct.aspx.cs, admin/InventoryProblems.aspx.cs, admin/onetime/ImportProductWithSupplier.aspx.cs, admin/Patch.aspx.cs, admin/POS_Delete.aspx.cs, admin/SalesByBrandHandler.cs, admin/SalesByCategoryHandler.cs, Service.asmx.cs
CREATE TABLE [dbo].[Order] (
    [id] int identity(1,1) not null primary key,
    [type] int NOT NULL DEFAULT (0),
    [IdCustomer] int NULL,
    [idStore] int NULL,
    [idPos] int NULL,
    [DateCreated] datetime NULL,
    [IsRestockFromATransfer] bit NOT NULL DEFAULT (0),
    [DeliveryOption] int NOT NULL DEFAULT (0),
    [ShipSticker] bit NOT NULL DEFAULT (0),
    [data] varbinary(max) NULL
)
GO

-- used by: AdminGeneral.aspx.cs, admin/ApiFixInventoryInvoice.cs, admin/ImportDatabaseCubeCart.aspx.cs, admin/ImportProduct.aspx.cs, admin/InventoryProblems.aspx.cs, admin/onetime/ImportProductWithSupplier.aspx.cs, admin/Patch.aspx.cs, admin/SalesByBrandHandler.cs, admin/SalesByCategoryHandler.cs, Service.asmx.cs
CREATE TABLE [dbo].[OrderLine] (
    [id] int identity(1,1) not null primary key,
    [idOrder] int NULL,
    [idProduct] int NOT NULL DEFAULT (0),
    [Qty] decimal(18,4) NOT NULL DEFAULT (0),
    [UnitPrice] decimal(18,4) NULL,
    [SubTotal] decimal(18,4) NOT NULL DEFAULT (0),
    [tax1] decimal(18,4) NULL,
    [tax2] decimal(18,4) NULL,
    [InvBefore] decimal(18,4) NOT NULL DEFAULT (0),
    [Cost] money NULL,
    [data] varbinary(max) NULL
)
GO

-- used by: admin/POS_Delete.aspx.cs
CREATE TABLE [dbo].[pos] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: admin/ApiUndeleteObject.cs, admin/ImportDatabaseCubeCart.aspx.cs, admin/Patch.aspx.cs, Global.asax.cs
CREATE TABLE [dbo].[Products] (
    [id] int identity(1,1) not null primary key,
    [code] nvarchar(100) NULL,
    [Data] varbinary(max) NULL
)
GO

-- used by: admin/ApiUndeleteObject.cs
CREATE TABLE [dbo].[Promotions] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: admin/Patch.aspx.cs, Oblelor.Database.DatabasePunch (admin/WebPunch.aspx)
CREATE TABLE [dbo].[Punchs] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL,
    [idEmployee] int NULL,
    [date] datetime NULL,
    [idStore] int NULL
)
GO

-- used by: admin/Patch.aspx.cs
CREATE TABLE [dbo].[Roles] (
    [Id] int identity(100,1) not null primary key,
    [Data] varbinary(max) NULL
)
GO

-- used by: admin/GenerateData.aspx.cs
CREATE TABLE [dbo].[SalesStats] (
    [date] datetime NULL
)
GO

-- used by: admin/Patch.aspx.cs
CREATE TABLE [dbo].[Sessions] (
    [key] varchar(100) NOT NULL,
    [value] varbinary(1000) NOT NULL,
    [Expiration] datetime NOT NULL,
    [Sliding] int NOT NULL,
    CONSTRAINT [PK_Sessions] PRIMARY KEY ([key])
)
GO

-- used by: admin/Patch.aspx.cs
CREATE TABLE [dbo].[settings] (
    [key] nvarchar(100) NOT NULL,
    [value] nvarchar(max) NULL,
    CONSTRAINT [PK_settings] PRIMARY KEY ([key])
)
GO

-- used by: admin/Patch.aspx.cs
CREATE TABLE [dbo].[Specifications] (
    [Id] int identity(1,1) not null primary key,
    [Data] varbinary(max) NULL
)
GO

-- used by: Global.asax.cs (Db.Attributs)
CREATE TABLE [dbo].[attributs] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Global.asax.cs (CustomRedirect)
CREATE TABLE [dbo].[CustomRedirects] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Global.asax.cs (Db.Groups)
CREATE TABLE [dbo].[groups] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Global.asax.cs (Db.QuickSelectPages)
CREATE TABLE [dbo].[QuickSelectPages] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Global.asax.cs (Referrer)
CREATE TABLE [dbo].[referrers] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Global.asax.cs (Db.Stickers)
CREATE TABLE [dbo].[stickers] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Global.asax.cs (Db.Stores)
CREATE TABLE [dbo].[stores] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Global.asax.cs (Tax)
CREATE TABLE [dbo].[taxes] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: admin/DefaultAdmin.aspx.cs (Db.EmployeeOnline)
CREATE TABLE [dbo].[EmployeesOnline] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Oblelor/Models/ReferrerAction.cs
CREATE TABLE [dbo].[ReferrerActions] (
    [id] int identity(1,1) not null primary key,
    [IdReferrer] int NOT NULL,
    [Type] int NOT NULL,
    [Date] datetime NOT NULL,
    [Ip] nvarchar(50) NULL,
    [Url] nvarchar(max) NULL
)
GO

-- used by: Oblelor/Scheduler.cs
CREATE TABLE [dbo].[ScheduleItems] (
    [Id] int identity(1,1) not null primary key,
    [Date] datetime NOT NULL,
    [Action] nvarchar(100) NOT NULL,
    [Data] nvarchar(max) NULL,
    [Done] bit NOT NULL DEFAULT (0)
)
GO

-- used by: Unsubscribe.aspx.cs, Inscription_Journal.aspx.cs, fr/emails (Newsletter.CampaignRecipient)
CREATE TABLE [dbo].[CampaignRecipients] (
    [IdUnique] uniqueidentifier NOT NULL PRIMARY KEY,
    [IdUser] int NOT NULL DEFAULT (0),
    [Email] nvarchar(255) NULL,
    [UnsubscribeByUser] bit NOT NULL DEFAULT (0)
)
GO

-- used by: admin/Portfolio.aspx.cs, fr/Project.aspx.cs (WebSite.Pages.Portfolio)
CREATE TABLE [dbo].[Portfolios] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: Pos/Shared/ProductFamily.cs (suggestions of the product pages)
CREATE TABLE [dbo].[ProductFamilies] (
    [id] int identity(1,1) not null primary key,
    [data] varbinary(max) NULL
)
GO

-- used by: WebSite.Report (admin/ReportPage.cs: the saved reports of a period)
CREATE TABLE [dbo].[Reports] (
    [id] int identity(1,1) not null primary key,
    [DateStart] datetime NOT NULL,
    [Type] int NOT NULL,
    [Scope] int NOT NULL DEFAULT (0),
    [IdGroup] int NOT NULL DEFAULT (0),
    [data] varbinary(max) NULL
)
GO

-- used by: Pos/Shared/Credit.cs (admin/ImportCustomer.aspx.cs: the customers' credit notes)
CREATE TABLE [dbo].[credit] (
    [id] int identity(1,1) not null primary key,
    [IdCustomer] int NOT NULL,
    [Amount] decimal(18,4) NOT NULL DEFAULT (0),
    [Date] datetime NULL
)
GO

-- used by: Pos.Shared.Communication (admin/CommunicationPage, AjaxCommunication; id = CommunicationType)
CREATE TABLE [dbo].[Communications] (
    [id] int not null primary key,
    [data] varbinary(max) NULL
)
GO
