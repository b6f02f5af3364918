-- ERP database (installed into pub): the fixed-overhead table that TbpMethods writes.
CREATE TABLE [ld-despesa-fixa] ([cod-canal] INT, [cod-regiao] INT, [dt-ini-validade] DATE, [df-matriz] DECIMAL(18,2), [df-regional] DECIMAL(18,2));
GO
