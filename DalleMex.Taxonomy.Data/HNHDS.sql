-- The publication database HNHDS: the publications and topics that DalleMex.Conversion's HNCopyDatabaseTask writes and
-- DalleMex.Taxonomy.Data joins by database name (HDS_PUBLICATION, HDS_TOPIC, HN_IM_JOIN), and the taxonomy structures that
-- DalleMex.Taxonomy.Data's VtdDatabase loads and saves (HNIM_*). Run on master; batches are separated by GO lines.
CREATE DATABASE [HNHDS]
GO
USE [HNHDS]
GO
CREATE TABLE [dbo].[HDS_PUBLICATION] ([PUB_UNID] varchar(255) NOT NULL PRIMARY KEY, [DOC_ID] varchar(255) NULL,
  [EFFECTIVE] bit NULL, [AUDIENCE] varchar(50) NULL, [PUBLICATION_DATE] datetime NULL, [PUB_TITLE] nvarchar(1000) NULL);
CREATE TABLE [dbo].[HDS_TOPIC] ([PUB_UNID] varchar(255) NOT NULL, [DOC_UNID] varchar(255) NOT NULL PRIMARY KEY,
  [DOC_HEADING] nvarchar(1000) NULL, [TOPIC_TYPE] nvarchar(255) NULL, [DOC_SORTER_HEADING] nvarchar(255) NULL,
  [DOC_NUMBER] varchar(255) NULL, [DOC_CHILDREN] int NULL, [DOC_LEVEL] int NULL, [CONTENT] int NULL,
  [ATTACHMENT_NAME] nvarchar(1000) NULL, [ATTACHMENT_TYPE] nvarchar(255) NULL, [ATTACHMENT] image NULL);
CREATE TABLE [dbo].[HN_IM_JOIN] ([MENUITEM_ID] varchar(255) NOT NULL, [MENU_ID] varchar(255) NOT NULL,
  [PUB_UNID] varchar(255) NOT NULL);
CREATE TABLE [dbo].[HNIM_Structure] ([ID] varchar(255) NOT NULL PRIMARY KEY, [isFlat] bit NOT NULL);
CREATE TABLE [dbo].[HNIM_StructureAttributes] ([OwnerId] varchar(255) NOT NULL, [Lcid] varchar(50) NOT NULL,
  [Title] varchar(1000) NULL, [Description] ntext NULL, [Comment] ntext NULL, PRIMARY KEY ([OwnerId], [Lcid]));
CREATE TABLE [dbo].[HNIM_Element] ([ID] varchar(255) NOT NULL PRIMARY KEY, [StructureId] varchar(255) NOT NULL,
  [NextElementId] varchar(255) NULL, [PreviousElementId] varchar(255) NULL, [ParentElementId] varchar(255) NULL,
  [SortOrder] int NULL, [IsLeaf] bit NOT NULL, [PubDatabase] nvarchar(255) NULL);
CREATE TABLE [dbo].[HNIM_ElementAttributes] ([OwnerId] varchar(255) NOT NULL, [Lcid] varchar(50) NOT NULL,
  [Title] varchar(1000) NULL, [Description] ntext NULL, [Comment] ntext NULL, PRIMARY KEY ([OwnerId], [Lcid]));
GO
